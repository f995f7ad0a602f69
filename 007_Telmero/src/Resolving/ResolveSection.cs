using System;

namespace Telmero.Resolving
{
    /// <summary>
    /// Раздел разрешения.
    /// </summary>
    public enum ResolveSection : byte
    {
        /// <summary>
        /// None comes last at 3, not first, so the default is Subject.
        /// </summary>
        Subject = 0,
        Object,
        Target,
        None,
        Condition,
        EncapsulatedTarget,
        Options,
        /// <summary>
        /// The section of the actor a selection is attached to, the effect's resolved target
        /// (ResolveProcessingState keeps it under Target).
        /// </summary>
        Secondary = Target,
        Source
    }
}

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
        Secondary,
        Source
    }
}

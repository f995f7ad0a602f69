using System;

namespace Telmero.Resolving.Constraints
{
    /// <summary>
    /// Представляет все возможные методы отбора сущностей в ограничениях
    /// </summary>
    public enum SelectionType : byte
    {
        /// <summary>
        /// Random is zero, so it is the default selection method.
        /// </summary>
        Random = 0,

        /// <summary>
        /// Обозначает ChoiceOf
        /// </summary>
        ChoiceOf
    }
}

using System;

namespace Telmero.Storage
{
    /// <summary>
    /// Виды операций в фильтре, когда фильтр объединяет условия разных фильтров.
    /// </summary>
    [Serializable]
    public enum FilterOperation : byte
    {
        /// <summary>
        /// And is zero, so it is the default combination of filters.
        /// </summary>
        And = 0,
        Or
    }
}

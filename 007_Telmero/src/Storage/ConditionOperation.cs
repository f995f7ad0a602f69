using System;

namespace Telmero.Storage
{
    /// <summary>
    /// Виды операций в условиях, которые формирует горизонтальный фильтр.
    /// </summary>
    [Serializable]
    public enum ConditionOperation : byte
    {
        /// <summary>
        /// Greate is zero and is the default. IsNull and IsNotNull are the members at 6 and 7.
        /// </summary>
        Greate = 0,
        GreateOrEqual,
        Less,
        LessOrEqual,
        Equal,
        NotEqual,
        IsNull,
        IsNotNull
    }
}

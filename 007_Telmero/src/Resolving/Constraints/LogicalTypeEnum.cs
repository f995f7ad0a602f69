namespace Telmero.Resolving.Constraints
{
    /// <summary>
    /// Представляет возможные варианты логического случая для оценки условия ограничения
    /// </summary>
    public enum LogicalTypeEnum
    {
        /// <summary>
        /// Equals is zero, so it is the default case.
        /// </summary>
        Equals = 0,
        NotEquals
    }
}

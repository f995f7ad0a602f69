namespace ContentModel
{
    /// <summary>
    /// Уровень отношений.
    /// </summary>
    public enum RelationshipType : byte
    {
        /// <summary>
        /// High is zero, so an unset relationship reads as High.
        /// </summary>
        High = 0,
        Median,
        Low
    }
}

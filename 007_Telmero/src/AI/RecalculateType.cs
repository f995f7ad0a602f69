namespace Telmero.AI
{
    /// <summary>
    /// Describes the kind of recalculation.
    /// </summary>
    public enum RecalculateType : byte
    {
        /// <summary>
        /// Add is zero, so it is the default recalculation.
        /// </summary>
        Add = 0,
        Remove,
        Reset
    }
}

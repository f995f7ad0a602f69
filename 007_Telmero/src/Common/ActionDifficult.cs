namespace Telmero.Common
{
    /// <summary>
    /// Сложность действия.
    /// </summary>
    public enum ActionDifficult : byte
    {
        /// <summary>
        /// Members run from Impossible at 0 up to Automatic at 5.
        /// </summary>
        Impossible = 0,
        Hard,
        Normal,
        Easy,
        Trivial,
        Automatic
    }
}

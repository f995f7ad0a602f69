namespace Telmero.Roll
{
    /// <summary>
    /// Тип переброса для атрибута в броске.
    /// </summary>
    public enum ReRollType : byte
    {
        /// <summary>
        /// Лучший.
        /// </summary>
        Best = 0,
        /// <summary>
        /// Худший.
        /// </summary>
        Worst
    }
}

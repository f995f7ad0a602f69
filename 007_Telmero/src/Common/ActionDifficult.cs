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
        Automatic,
        /// <summary>
        /// Not a rating of any roll: None stands for no action at all, and VeryDifficult is a
        /// colour step the UI keeps beside Impossible. Nothing in the game logic returns them.
        /// </summary>
        None,
        VeryDifficult
    }
}

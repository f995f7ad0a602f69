namespace Telmero.Rimbal
{
    /// <summary>
    /// Тип игрока в Rimbal
    /// </summary>
    public enum PlayerType : byte
    {
        /// <summary>
        /// Основной игрок
        /// </summary>
        Default = 0,
        /// <summary>
        /// Игрок пенальти
        /// </summary>
        Penalty,
        /// <summary>
        /// Резервный игрок
        /// </summary>
        Reserve,
        /// <summary>
        /// Травмированный игрок
        /// </summary>
        Injure,
        /// <summary>
        /// Field roles the team view gives a bullet colour to; no player is given them by the
        /// game logic.
        /// </summary>
        Shooter,
        Sweeper,
        Rover,
        Runner
    }
}

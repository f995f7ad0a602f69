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
        Injure
    }
}

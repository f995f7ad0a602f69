namespace Telmero.Roll
{
    /// <summary>
    /// Роль участника в проверке.
    /// </summary>
    public enum RollOwnerType : byte
    {
        /// <summary>
        /// Инициатор.
        /// </summary>
        Initiator = 0,
        /// <summary>
        /// Цель.
        /// </summary>
        Target
    }
}

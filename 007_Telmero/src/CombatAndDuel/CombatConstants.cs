namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Список типов ИИ
    /// </summary>
    public enum AICombatBehavior : byte
    {
        /// <summary>
        /// Explicit values pin Aggressive to 0 and Defensive to 1.
        /// </summary>
        Aggressive = 0,
        Defensive = 1,
    }


    /// <summary>
    /// Explicit values fix each side at its number. The Cast variants at 3 and 4 follow Challenger
    /// and Challenged in that order.
    /// </summary>
    public enum Initiative : byte
    {
        Unknown = 0,
        /// <summary>
        /// Подающий вызов
        /// </summary>
        Challenger = 1,
        /// <summary>
        /// Отвечатель
        /// </summary>
        Challenged = 2,
        ChallengerCast = 3,
        ChallengedCast = 4
    }
}

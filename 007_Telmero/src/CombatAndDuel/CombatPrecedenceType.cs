namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Порядок дуэли.
    ///</summary>
    public enum CombatPrecedenceType : byte
    {
        /// <summary>
        /// None is zero. The members after it take 1 to 7 in declaration order.
        /// </summary>
        None = 0,
        Initiative,
        InitiativeRounds,
        InitiativeChallengedFirst,
        InitiativeChallengerFirst,
        ReplyInitiative,
        ReplyChallengedFirst,
        ReplyChallengerFirst
    }
}

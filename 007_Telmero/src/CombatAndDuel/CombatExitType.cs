namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Методы выхода из боя.
    ///</summary>
    public enum CombatExitType : byte
    {
        /// <summary>
        /// None is zero, so it is what an unset field holds.
        /// </summary>
        None = 0,
        FirstBlood,
        Quietus,
        Wound
    }
}

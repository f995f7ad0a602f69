namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Методы выхода из боя.
    ///</summary>
    public enum CombatExitType : byte
    {
        /// <summary>
        /// Undefined is zero, so it is what an unset field holds.
        /// </summary>
        Undefined = 0,
        FirstBlood,
        Quietus,
        Wound
    }
}

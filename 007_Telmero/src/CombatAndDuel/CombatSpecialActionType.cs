namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Дополнительное боевое действие.
    ///</summary>
    public enum CombatSpecialActionType : byte
    {
        /// <summary>
        /// The explicit values pin each action to its stored byte.
        /// </summary>
        Pace = 0,
        Salute = 1
    }
}

namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Касательно боевых эффектов.
    ///</summary>
    public enum CombatConditionType : byte
    {
        /// <summary>
        /// Undefined is zero, so an unset condition reads as Undefined.
        /// </summary>
        Undefined = 0,
        SchoolOnly,
        SchoolProhibition,
        PhemeMaximum,
        PhemeMinimum,
        NoProhibitions
    }
}

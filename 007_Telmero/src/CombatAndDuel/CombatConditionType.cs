namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Касательно боевых эффектов.
    ///</summary>
    public enum CombatConditionType : byte
    {
        /// <summary>
        /// None is zero, so an unset condition reads as None.
        /// </summary>
        None = 0,
        SchoolOnly,
        SchoolProhibition,
        PhemeMaximum,
        PhemeMinimum,
        NoProhibitions
    }
}

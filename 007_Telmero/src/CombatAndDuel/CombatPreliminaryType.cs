namespace Telmero.CombatAndDuel
{
    ///<summary>
    ///Виды предсражений.
    ///</summary>
    public enum CombatPreliminaryType : byte
    {
        /// <summary>
        /// Неизвестный вид
        /// </summary>
        None = 0,

        /// <summary>
        /// У Носового Платка.
        /// Признаки: без салюта, без проходки, дистанция - Melee, 
        /// движение по арене запрещено.
        /// </summary>
        AuMouchoir,
 
        /// <summary>
        /// Разворот укороченный
        /// </summary>
        DemiTourShort,

        /// <summary>
        /// Разворот полный
        /// </summary>
        DemiTourLong,

        /// <summary>
        /// Салют укороченный
        /// </summary>
        SaluteShort,

        /// <summary>
        /// Салют стандартный
        /// </summary>
        SaluteStandard,

        /// <summary>
        /// Режим установки
        /// </summary>
        SetTo,

        /// <summary>
        /// Случайное столкновение
        /// </summary>
        ChanceEncounter
    }
}

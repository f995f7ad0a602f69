/*
 * Serializable byte distances. Melee is zero; CombatRule picks Near only for ChanceEncounter.
 */
using System;

namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Представляет дистанцию.
    /// </summary>
    [Serializable]
    public enum Range : byte
    {
        Melee = 0,
        Near,
        Far,
        Distant
    }
}

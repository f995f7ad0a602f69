using System;

namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Результаты боя.
    /// </summary>
    [Serializable]
    public enum CombatStatus : byte
    {
        /// <summary>
        /// Success is zero, so it is the default status.
        /// </summary>
        Success = 0,
        Failure,
        RoundIsNotSet, //в боевом раунде не установлено ни одно ответное действие
        NoCombat,
        CombatantNotFound,
        PaletteNotFound,
        /// <summary>
        /// End and Cancel separate a combat that ran its course from one stopped early.
        /// </summary>
        End,   // бой закончился естественным образом
        Cancel, // бой окончился досрочно (дерись до первой крови например)
        None
    }
}

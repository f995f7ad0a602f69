using System;

namespace Telmero.Rimbal
{
    /// <summary>
    /// Представляет тип принадлежности мяча
    /// </summary>
    [Serializable]
    public enum RimbalPossessionType : byte
    {
        /// <summary>
        /// Team is zero, so possession defaults to a team.
        /// </summary>
        Team = 0,
        Neutral
    }
}

using System;

namespace Telmero.Rimbal
{
    /// <summary>
    /// Тип игры в контексте команды.
    /// </summary>
    [Serializable]
    public enum RimbalTeamPlayType : byte
    {
        /// <summary>
        /// Move is zero, so it is the default play type. Fatigue is last, at 10.
        /// </summary>
        Move = 0,
        Score,
        Cast,
        Spell,
        Strike,
        Interfere,
        Control,
        Check,
        Foul,
        Guard,
        Fatigue,
        /// <summary>
        /// Play types the rimbal UI names; no team play of these types is created by the game
        /// logic.
        /// </summary>
        Offence,
        Defence,
        Heal,
        Recover,
        UseCommandItem,
        Combo
    }
}

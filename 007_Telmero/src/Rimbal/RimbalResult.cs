using System;

namespace Telmero.Rimbal
{
    /// <summary>
    /// Результаты противостояния игроков в Rimbal
    /// </summary>
    [Serializable]
    public enum RimbalResult : byte
    {
        /// <summary>
        /// The type is serializable. Inserting a member renumbers every member after it.
        /// </summary>
        Draw = 0,
        NextRound,
        Victory,
        Fail,
        Beaten, //разбит всухую
        Error
    }
}

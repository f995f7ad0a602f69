using System;

namespace Telmero.Rimbal
{
    /// <summary>
    /// Представляет тип периода игры в Rimbal - верхнюю и нижнюю половину и период равенства.
    /// </summary>
    [Serializable]
    public enum RimbalRoundType : byte
    {
        /// <summary>
        /// Neutral comes last at 2, after the two halves.
        /// </summary>
        Top = 0,
        Bottom,
        Neutral
    }
}

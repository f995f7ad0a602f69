/*
 * Serializable byte round outcome with two values. NextRound is zero, the default.
 */
using System;

namespace Telmero.Rimbal
{
    [Serializable]
    public enum RimbalRoundResult : byte
    {
        NextRound = 0,
        NextOrder
    }
}

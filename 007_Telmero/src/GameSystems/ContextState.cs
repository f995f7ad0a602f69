/*
 * Serializable byte state of a context. Unknown is zero, the default.
 */
using System;

namespace Telmero.GameSystems
{
    [Serializable]
    public enum ContextState : byte
    {
        Unknown = 0,
        Started,
        ReadyToStart,
        Waiting
    }
}

/*
 * Serializable byte resolution outcomes. Unresolved is zero, so an unassigned status reads as
 * Unresolved.
 */
using System;

namespace Telmero.Resolving
{
    /// <summary>
    /// Статусы разрешения.
    /// </summary>
    [Serializable]
    public enum ResolveStatus : byte
    {
        Unresolved = 0,
        Success,
        Failure,
        Partially,
        NeedConfirmation
    }
}

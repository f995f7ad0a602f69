/*
 * Two byte-backed duel states. Wait is zero, the default.
 */
namespace Telmero.GameSystems
{
    public enum DuelState : byte
    {
        Wait = 0,
        Combat = 1,
    }
}

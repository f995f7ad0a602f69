/*
 * Byte-backed results of duel operations. Success is zero, so an unassigned status reads as
 * Success.
 */
namespace Telmero.CombatAndDuel
{
    /// <summary>
    /// Результаты операций с дуэлью.
    /// </summary>
    public enum DuelStatus : byte
    {
        Success = 0,
        Failure,
        NoDuel,
        NoDuelist,
        NoFriendshipBetweenChallengedAndSecond,
        NoFriendshipBetweenChallengerAndSecond,
        IsNotChallenged,
        IsNotChallenger,
        ErrorToSetDuelType
    }
}

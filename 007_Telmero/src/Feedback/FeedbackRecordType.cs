/*
 * Every feedback record kind has an explicit number, from Unknown at 0 to Suspended at 21, so
 * reordering members keeps stored and compared values the same.
 */
namespace Telmero.Feedback
{
    /// <summary>
    /// Представляет тип записи в отчёте.
    /// </summary>
    public enum FeedbackRecordType
    {
        /// <summary>
        /// Zero, so an unassigned record type reads as Unknown.
        /// </summary>
        Unknown = 0,
        AttendClass = 1,
        AttendDuel = 2,
        Detention = 3,
        DeusExMachina = 4,
        DuelConclusion = 5,
        Exam = 6,
        GainedLostEntities = 7,
        HallSessions = 8,
        Illness = 9,
        Merit = 10,
        PraetextraCourt = 11,
        Rest = 12,
        UseAction = 13,
        UseAbility = 14,
        UseItem = 15,
        UseSpell = 16,
        Reprimand = 17,
        Emotion = 18,
        Train = 19,
        Clique = 20,
        Suspended = 21,
    }
}

/*
 * Reports a ball cast as one sentence naming the initiator, the points the cast scored and the
 * score that results.
 */
using ContentModel;

namespace Telmero.Feedback
{
    /// <summary>
    /// CastFeedbackRecord
    /// </summary>
    public class CastFeedbackRecord : RimbalFeedbackRecord
    {
        #region Public properties

        /// <summary>
        /// Points
        /// </summary>
        public int Points { get; set;}

        /// <summary>
        /// Score
        /// </summary>
        public int Score { get; set;}

        #endregion

        #region Protected methods

        protected override string GetDisplayName()
        {
            // Points and Score are printed exactly as set and stay zero unless assigned.
            return string.Format("{0} has cast the ball and scored {1} points. The current score is now {2}.",
                        Initiator.DisplayName, Points.ToString(), Score.ToString());
        }

        #endregion
    }
}

/*
 * Feedback record for a scoring action whose display name names the initiator and, only on
 * success, shows the current Score; the failure message leaves the score out.
 */
using Telmero.Resolving;
using Telmero.Storage;
using Common;
using ContentModel;

namespace Telmero.Feedback
{
    public class ScoreFeedbackRecord : RimbalFeedbackRecord
    {
        public int Score { get; set; }

        protected override string GetDisplayName()
        {
            return ExecutionStatus == Wrappers.ExecutionStatus.Success
                ? string.Format("{0} has scored! The current score is now {1}.", Initiator.DisplayName,
                                Score.ToString())
                : string.Format("{0} has failed to score.", Initiator.DisplayName);
        }
    }
}

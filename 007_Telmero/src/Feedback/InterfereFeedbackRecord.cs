/*
 * Builds display text for an interference record: a round-ending success message, or a failure
 * message for any status other than Success.
 */
namespace Telmero.Feedback
{
    public class InterfereFeedbackRecord : RimbalFeedbackRecord
    {
        protected override string GetDisplayName()
        {
            // Initiator is dereferenced in both branches, so it must be set.
            return ExecutionStatus == Wrappers.ExecutionStatus.Success
                       ? string.Format(
                           "{0} has interefered with the Play, causing the Round to end.",
                           Initiator.DisplayName)
                       : string.Format(
                           "{0} failed to interfere with the play.",
                           Initiator.DisplayName);
        }
    }
}

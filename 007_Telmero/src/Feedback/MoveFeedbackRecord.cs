/*
 * Rimbal feedback records expose a DisplayName built by the virtual GetDisplayName, which returns
 * empty in the base; the move record fills it with a success or failure sentence about the ball.
 */
using Telmero.Rimbal;
using Telmero.Wrappers;

namespace Telmero.Feedback
{

    /// <summary>
    /// Base class for all rimbal related feedback.
    /// </summary>
    public class RimbalFeedbackRecord : FeedbackRecord
    {
        public RimbalTeamPlayType PlayType { get { return _rimbalTeamPlayType; } set { _rimbalTeamPlayType = value; } }
        /// <summary>
        /// Computed on each read, not stored.
        /// </summary>
        public string DisplayName { get { return GetDisplayName(); } }

        private RimbalTeamPlayType _rimbalTeamPlayType;

        protected virtual string GetDisplayName() { return string.Empty; }
    }

    /// <summary>
    /// Ball move feedback record.
    /// </summary>
    public class MoveFeedbackRecord : RimbalFeedbackRecord
    {
        public RimbalBallPosition BallPosition { get; set; }

        protected override string GetDisplayName()
        {
			// Any status other than Success gives the failure sentence, which leaves out the ball
			// position.
			if (ExecutionStatus == ExecutionStatus.Success)
            {
                return string.Format("{0} has moved the ball to {1}.", Initiator.DisplayName,
                                     RimbalBallPositionResolver.GetName(BallPosition));
            }
            return string.Format("{0} has failed to move the ball.", Initiator.DisplayName);
        }
    }
}

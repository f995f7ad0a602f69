/*
 * Rimbal feedback record announcing a tie. It is named after the initiator when there is one and
 * after the stored team otherwise.
 */
using Telmero.Rimbal;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Feedback
{
    public class TieFeedbackRecord : RimbalFeedbackRecord
    {
        private RimbalTeam _team;

        public RimbalTeam Team
        {
            get { return _team; }
            set { _team = value; }
        }

        protected override string GetDisplayName()
        {
            // With no initiator the team's name is used, so Team must be set in that case.
            if (Initiator == null)
            {
                return string.Format("{0} is in tie!", Team.DisplayName);
            }

            return string.Format("{0} is in tie!", Initiator.DisplayName);
        }
    }
}

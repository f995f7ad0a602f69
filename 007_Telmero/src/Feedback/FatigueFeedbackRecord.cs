/*
 * Feedback record for a fatigue action that stores the target character's Guid and builds a
 * one-line display name. The display name names the initiator and target and says whether the
 * action succeeded, and Target is looked up from the Repository on each read.
 */
using System;
using ContentModel;
using Common;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class FatigueFeedbackRecord : RimbalFeedbackRecord
    {
        private Guid _target = Guid.Empty;
        public Guid TargetGuid
        {
            get { return _target; }
            set { _target = value; }
        }

        public Character Target
        {
            get { return Repository.GetObject(TargetGuid) as Character; }
        }

        protected override string GetDisplayName()
        {
            return ExecutionStatus == Wrappers.ExecutionStatus.Success
                       ? string.Format("{0} has fatigued {1}.", Initiator.DisplayName, Target.DisplayName)
                       : string.Format("{0} failed to fatigue {1}.", Initiator.DisplayName,Target.DisplayName);   
        }
    }

}

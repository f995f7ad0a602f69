/*
 * Holds the target and damage of a check action and turns them into one sentence. The target is
 * kept as a Guid and looked up in the repository each time it is read, so the text uses whatever
 * object the repository holds at that moment.
 */
using System;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    public class CheckFeedbackRecord : RimbalFeedbackRecord
    {
        #region Fields

        private Guid _target = Guid.Empty;
        private int _damage;

        #endregion

        #region Virtual properties

        public Guid TargetGuid
        {
            get { return _target; }
            set { _target = value; }
        }

        public Character Target
        {
            // The as cast yields null when the Guid is not found or the object is not a Character.
            get { return Repository.GetObject(TargetGuid) as Character; }
        }

        public int Damage
        {
            get { return _damage; }
            set { _damage = value; }
        }

        #endregion

        #region Overrides of RimbalFeedbackRecord

        protected override string GetDisplayName()
        {
            // Only Success gets the damage wording; every other status falls through to the
            // failure sentence.
            if (ExecutionStatus == ExecutionStatus.Success)
                return string.Format("{0} has checked {1}, causing {2} points of damage.", Initiator.DisplayName, Target.DisplayName, Damage.ToString());
            
            return string.Format("{0} failed to check {1}.", Initiator.DisplayName, Target.DisplayName);
        }
        #endregion
    }
}

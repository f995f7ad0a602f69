/*
 * Feedback record for a strike. It stores the struck character's Guid and looks that character up
 * in the repository whenever the display text is built.
 */
#region

using System;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

#endregion

namespace Telmero.Feedback
{
    public class StrikeFeedbackRecord : RimbalFeedbackRecord
    {
        #region Private fields

        private Guid _strikedCharacter = Guid.Empty;

        #endregion

        #region Public properties

        public Guid StrikedCharacterGuid
        {
            get { return _strikedCharacter; }
            set { _strikedCharacter = value; }
        }

        public Character StrikedCharacter
        {
            // Looked up on every read, and null when the stored object is not a Character.
            get { return Repository.GetObject(StrikedCharacterGuid) as Character; }
        }

        #endregion

        #region Protected methods

        protected override string GetDisplayName()
        {
            // Success gives the sent-to-the-reserve text. Every other execution status is reported
            // as a failed strike.
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                return string.Format("{0} has strick {1}, sending them to the reserve.", Initiator.DisplayName,
                                     StrikedCharacter.DisplayName);
            }
            return string.Format("{0} failed to strike {1}.", Initiator.DisplayName, StrikedCharacter.DisplayName);
        }

        #endregion
    }
}

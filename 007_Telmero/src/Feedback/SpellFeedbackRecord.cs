/*
 * Rimbal play record for a spell play: it holds the use-spell record for the cast and takes its
 * display name from the feedback helper's spell text for that record.
 */
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Feedback;

namespace Telmero.Feedback
{
    public class SpellFeedbackRecord : RimbalFeedbackRecord
    {
        private UseSpellFeedbackRecord _spellRecord;

        public UseSpellFeedbackRecord SpellRecord
        {
            get
            {
                return _spellRecord;
            }
            set
            {
                _spellRecord = value;
            }
        }

        protected override string GetDisplayName()
        {
            return FeedbackXmlHelper.GetSpellFeedbackText(SpellRecord);
        }
    }
}

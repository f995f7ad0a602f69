/*
 * Appends transfer sentences to the base effect text. The first section tells the player what they
 * transferred and to whom. The second states passively what went to the mandatory target.
 */
using ContentModel;
using Telmero.GameSystems;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    public class TransferFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region Implementation of IFormatableFeedbackRecordItem

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);
            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have transferred {0} to {1}.", SubjectInfo.GetEffectSectionInfoText(wrapType), GetMandatoryTargetSectionText(wrapType));
            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);
            // Unlike the other items, no initiator is named here, so observers see only what moved
            // and where it went.
            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} was transferred to {1}.", SubjectInfo.GetEffectSectionInfoText(wrapType), GetMandatoryTargetSectionText(wrapType));
            return result;
        }

        #endregion
    }
}

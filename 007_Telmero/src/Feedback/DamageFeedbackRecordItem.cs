/*
 * Builds damage feedback text, adding to the base section text and reporting Magnitude as the
 * amount. The first section uses second person, and the second section names the initiator through
 * the owning record.
 */
using Telmero.Wrappers;

namespace Telmero.Feedback
{
	public class DamageFeedbackRecordItem : EffectFeedbackRecordItem
	{
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetFirstSectionEffectFeedbackText(wrapType);

            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You damaged {0} for {1}.", GetMandatoryTargetSectionText(wrapType), Magnitude.ToString());

            return str;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetSecondSectionEffectFeedbackText(wrapType);

            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} damaged {1} for {2}!", Owner.GetInitiator(wrapType), GetMandatoryTargetSectionText(wrapType), Magnitude.ToString());

            return str;
        }
    }
}

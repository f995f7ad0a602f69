/*
 * Builds the first-section gift text. The subject is prefixed with Magnitude only when it is above
 * 1: Magnitude 3 puts "3 " before the subject, and Magnitude 1 puts nothing.
 */
using Telmero.Wrappers;

namespace Telmero.Feedback
{
	public class GiveFeedbackRecordItem : EffectFeedbackRecordItem
	{
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetFirstSectionEffectFeedbackText(wrapType);

            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You gave a gift of {0}{1} to {2}.", Magnitude > 1 ? string.Format("{0} ", Magnitude) : string.Empty, SubjectInfo.GetEffectSectionInfoText(wrapType), TargetInfo.GetEffectSectionInfoText(wrapType));
            
            return str;
        }
    }
}

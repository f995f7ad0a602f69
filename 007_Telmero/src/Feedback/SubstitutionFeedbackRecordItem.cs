/*
 * Writes the feedback sentence for an effect that makes a target use one value in place of another
 * on all rolls. The text is added after the base item's text. ObjectInfo is the value now used and
 * SubjectInfo the one it replaces. Only the first section checks whether the player is the target.
 */
using Telmero.Favor;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Feedback
{
    public class SubstitutionFeedbackRecordItem : EffectFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            // A player target gets "You will now use ..."; any other target is named through
            // GetMandatoryTargetSectionText.
            if (IsPlayerTarget)
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You will now use {0} instead of {1} on all rolls.",
                    new string[] { ObjectInfo.GetEffectSectionInfoText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType) });
            else
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} will now use {1} instead of {2} on all rolls.",
                    new string[] { GetMandatoryTargetSectionText(wrapType), ObjectInfo.GetEffectSectionInfoText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType) });

            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);

            // The second section always names the target, even when it is the player.
            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} will now use {1} instead of {2} on all rolls.",
                new string[] { GetMandatoryTargetSectionText(wrapType), ObjectInfo.GetEffectSectionInfoText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType) });

            return result;
        }
    }
}

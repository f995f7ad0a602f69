/*
 * Builds the player-facing text for a delay effect by adding one sentence to each of the two
 * feedback sections that the base EffectFeedbackRecordItem produces. Each sentence is formatted
 * through FeedbackXmlHelper with the caller's wrap type and names the subject effect, together
 * with the target or the initiator where the wording needs them.
 */
using ContentModel;

namespace Telmero.Feedback
{
    public class DelayFeedbackRecordItem : EffectFeedbackRecordItem
    {
        #region Overrides

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetFirstSectionEffectFeedbackText(wrapType);
            // When the player is the target, the sentence is in the second person and no target
            // text is inserted; otherwise the mandatory target text fills the first placeholder.
            if (IsPlayerTarget)
            {
                str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You will now attempt to delay {0}.", SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            else
            {
                str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} will now attempt to delay {1}.",
                                            GetMandatoryTargetSectionText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            return str;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetSecondSectionEffectFeedbackText(wrapType);
            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} gave {1} the ability to delay {2}.",
                                            Owner.GetInitiator(wrapType), 
                                            GetMandatoryTargetSectionText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType)
                                            );
            return str;
        }
        #endregion
    }
}

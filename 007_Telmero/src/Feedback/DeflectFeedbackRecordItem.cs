/*
 * Builds the deflect effect's feedback sentences, appending each one to the base text for its
 * section. The first section addresses the reader as You when the player is the target, and names
 * the target otherwise. The second section credits the effect's initiator with giving the target
 * the ability to deflect the subject to the object.
 */
using ContentModel;
using Telmero.Inventory;
using Telmero.Resolving;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class DeflectFeedbackRecordItem : EffectFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);

            if (IsPlayerTarget)
            {
                // The subject fills the first slot and the object the second, matching the order
                // used for the named-target sentence below.
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You will now attempt to deflect {0} to {1}.",
                            SubjectInfo.GetEffectSectionInfoText(wrapType),
                            ObjectInfo.GetEffectSectionInfoText(wrapType));
            }
            else
            {
                string helper = GetMandatoryTargetSectionText(wrapType);
                text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} will now attempt to deflect {1} to {2}.",
                            helper,
                            SubjectInfo.GetEffectSectionInfoText(wrapType),
                            ObjectInfo.GetEffectSectionInfoText(wrapType));
            }

            return text;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetSecondSectionEffectFeedbackText(wrapType);

            // Unlike the first section, this sentence does not check IsPlayerTarget and always
            // names the target through GetMandatoryTargetSectionText.
            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} gave {1} the ability to deflect {2} to {3}."
                , Owner.GetInitiator(wrapType)
                , GetMandatoryTargetSectionText(wrapType)
                , SubjectInfo.GetEffectSectionInfoText(wrapType)
                , ObjectInfo.GetEffectSectionInfoText(wrapType));

            return text;
        }
    }
}

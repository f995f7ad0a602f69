/*
 * Builds equip feedback text. The first section tells what the target now wears, in second person
 * when the target is the player and otherwise naming the target. The second section says the
 * record's initiator compelled the target to wear the subject.
 */
using Telmero.Wrappers;

namespace Telmero.Feedback
{
	public class EquipFeedbackRecordItem : EffectFeedbackRecordItem
	{	
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetFirstSectionEffectFeedbackText(wrapType);

            if (this.IsPlayerTarget)
            {
                str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You now wears {0}.", this.SubjectInfo.GetEffectSectionInfoText(wrapType));
            }
            else
            {
                // GetMandatoryTargetSectionText gives the target's text for the wording used when
                // the target is not the player.
                str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} now wears {1}.", GetMandatoryTargetSectionText(wrapType), this.SubjectInfo.GetEffectSectionInfoText(wrapType));
            }

            return str;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string str = base.GetSecondSectionEffectFeedbackText(wrapType);

            str += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has compelled {1} to wear {2}.", Owner.GetInitiator(wrapType), GetMandatoryTargetSectionText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType));
                
            return str;
        }
	}
}

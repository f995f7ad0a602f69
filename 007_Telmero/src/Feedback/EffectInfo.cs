/*
 * Builds the player-facing text for a few game effects. The two record classes choose a sentence
 * for a foul or a ball-control attempt from ExecutionStatus and the initiator's display name. The
 * reprimand and control items take the text their base class already produces for each section and
 * append one wrapped sentence. They fill its placeholders from the target section text, the
 * effect's section info and, in the second section, the owner's initiator.
 * DisplayFeedbackRecordItem adds nothing and keeps the base behaviour.
 */
using Telmero.Effects;
using Telmero.Wrappers;
using Telmero.Rimbal;
using Telmero.Scheduler;
using Telmero.Reprimand;
using ContentModel;

namespace Telmero.Feedback
{
	public class FoulFeedbackRecord : RimbalFeedbackRecord
	{
        protected override string GetDisplayName()
        {
            // Any status other than Success, not only an outright failure, takes the "failed"
            // wording in the else branch.
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                return string.Format("{0} has fouled the ball, ending all enchantments in play.",Initiator.DisplayName);
            }
            else
            {
                return string.Format("{0} failed to foul the ball.", Initiator.DisplayName);
            }
        }
    }

    public class ControlFeedbackRecord : RimbalFeedbackRecord
    {
        protected override string GetDisplayName()
        {
            if (ExecutionStatus == ExecutionStatus.Success)
            {
                return string.Format("{0} is in control of the ball.", Initiator.DisplayName);
            }
            else
            {
                return string.Format("{0} failed to gain control over the ball.", Initiator.DisplayName);
            }
        }
    }

    public class DisplayFeedbackRecordItem : EffectFeedbackRecordItem
	{
		
	}

	public class ReprimandFeedbackRecordItem : EffectFeedbackRecordItem
	{
		public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
		{
			// Appending to the base text rather than replacing it keeps whatever the base class
			// puts in this section, with the new wrapped sentence placed after it.
			string feedbackText = base.GetFirstSectionEffectFeedbackText(wrapType);
		
			feedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have caused {0} to be reprimanded by {1}.", 
                GetMandatoryTargetSectionText(wrapType), 
                ObjectInfo.GetEffectSectionInfoText(wrapType)
			);

			return feedbackText;
		}

		public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
		{
			string feedbackText = base.GetSecondSectionEffectFeedbackText(wrapType);

            // Placeholders are positional: {0} is the target text, {1} the effect section info and
            // {2} the owner's initiator, so reordering the arguments changes the sentence.
            feedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} were reprimanded by {1}, thanks to {2}.", 
                GetMandatoryTargetSectionText(wrapType), 
                ObjectInfo.GetEffectSectionInfoText(wrapType),
                Owner.GetInitiator(wrapType)
            );

			return feedbackText;
		}
	}

    public class ControlFeedbackRecordItem : EffectFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string feedbackText = base.GetFirstSectionEffectFeedbackText(wrapType);

            feedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have taken control of {0}!",
                GetMandatoryTargetSectionText(wrapType)
            );
        

            return feedbackText;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string feedbackText = base.GetSecondSectionEffectFeedbackText(wrapType);

            feedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have been Controlled by {0}!",            
                Owner.GetInitiator(wrapType)
            );

            return feedbackText;
        }
    }

}

/*
 * Appends initiate-effect sentences to the base feedback text. The first section speaks to the
 * player as the actor, and the second speaks to the player as one of those affected. If the
 * rendered subject text contains "Duel", the duel wording is used. In a duel the target info is
 * read as a pair of entities, and whichever of the two is not the player is named.
 */
using ContentModel;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class InitiateFeedbackRecordItem : EffectFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            // This is a substring test on the rendered subject text, so any subject whose text
            // includes "Duel" takes this branch, and TargetInfo must then be a
            // TwoEntitiesEffectSectionInfo or the casts below throw. Non-duel initiates use the
            // adventure wording, addressing the player as "You" when IsPlayerTarget holds.
            if (SubjectInfo.GetEffectSectionInfoText(wrapType).Contains("Duel"))
            {
                if (IsPlayerInTargets)
                {
                    // This picks the opponent. If the first entity is the player, the second
                    // entity's Guid is wrapped, otherwise the first's. For example, with entities
                    // (player, X) the message names X.
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have challenged {0} to a Duel.",
                        ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntity == Repository.Game.SystemObjects.Player ?
                        FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).SecondEntityGuid)
                        : FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid));
                }
                else
                {
                    // When the player is not among the targets, the mandatory target text names
                    // the duellists instead.
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have instigated a Duel {0}.", GetMandatoryTargetSectionText(wrapType));
                }
            }
            else if (IsPlayerTarget)
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You embarked on {0} adventure!", SubjectInfo.GetEffectSectionInfoText(wrapType));
            else
                result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} embarked on {1} adventure!", TargetInfo.GetEffectSectionInfoText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType));

            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);

            // Only duels add text to the second section; any other subject returns the base text
            // unchanged.
            if (SubjectInfo.GetEffectSectionInfoText(wrapType).Contains("Duel"))
            {
                if (IsInitiatorInTargets)
                {
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have been challenged to a Duel by {0}!", ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntity == Repository.Game.SystemObjects.Player ?
                        FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).SecondEntityGuid)
                        : FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid));
                }
                else
                {
                    // Here the player was drawn in by someone else. Owner.GetInitiator supplies
                    // the instigator, and the same first-or-second test names the player's
                    // opponent.
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has instigated a Duel between you and {1}!", Owner.GetInitiator(wrapType),
                        ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntity == Repository.Game.SystemObjects.Player ?
                        FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).SecondEntityGuid)
                        : FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid));
                }
            }

            return result;
        }
    }
}

/*
 * Builds the feedback sentence for a temporary change to a statistic, placed after the base item's
 * text and followed by any perk effect text. The sign of Magnitude chooses "increased" or
 * "decreased", and its absolute value is the amount shown. Relationship statistics (level,
 * maximum, minimum) are phrased as a relationship between the affected entities, and every other
 * statistic names the mandatory targets. In the second section the relationship sentence is only
 * written when TargetInfo is a TwoEntitiesEffectSectionInfo. The three private helpers cast
 * TargetInfo to that type and replace the player with "you"-style wording.
 */
using System;
using Telmero.Resolving;
using Storage;
using Telmero.Statistic;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class IncreaseFeedbackRecordItem : CollectionFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetFirstSectionEffectFeedbackText(wrapType);

            // Example: Magnitude -3 prints "decreased ... by 3"; Magnitude 0 prints "increased ...
            // by 0".
            int magnitude = Math.Abs(Magnitude);
            // The statistic is found from the subject's title, and that decides which sentence
            // form is used.
            switch (TerminalNodeHelper.GetStatisticKey(SubjectInfo.Title))
            {
                case StatisticKey.RelationshipLevel:
                case StatisticKey.RelationshipMaximum:
                case StatisticKey.RelationshipMinimum:
                    // First-section relationship text names the relationship and its target
                    // through their own section info, with no mandatory-target list.
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have temporarily {0} the {1} {2} by {3}.",
                        new String[] { Magnitude < 0 ? "decreased" : "increased", SubjectInfo.GetEffectSectionInfoText(wrapType), TargetInfo.GetEffectSectionInfoText(wrapType), magnitude.ToString() });
                    break;
                default:
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You temporarily {0} {1} {2} by {3}.",
                        new String[] { Magnitude < 0 ? "decreased" : "increased", GetMandatoryTargetsSectionText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType), magnitude.ToString() });
                    break;
            }

            result += GetFirstSectionPerksEffectsFeedbackText(wrapType);

            return result;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string result = base.GetSecondSectionEffectFeedbackText(wrapType);

            int magnitude = Math.Abs(Magnitude);
            switch (TerminalNodeHelper.GetStatisticKey(SubjectInfo.Title))
            {
                case StatisticKey.RelationshipLevel:
                case StatisticKey.RelationshipMaximum:
                case StatisticKey.RelationshipMinimum:
                    // If the target info is some other type, no sentence is added for a
                    // relationship statistic in this section, though perk text still follows.
                    if (TargetInfo is TwoEntitiesEffectSectionInfo)
                    {
                        // When the player is one of the pair, the sentence says "Your ..." and
                        // names only the other entity.
                        if (IsPlayerInTargets)
                        {
                            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "Your {0} with {1} was temporarily {2} by {3} by {4}.",
                                new String[] { SubjectInfo.GetEffectSectionInfoText(wrapType), NotPlayerTargetRelationshipEntity(wrapType), Magnitude < 0 ? "decreased" : "increased", magnitude.ToString(), Owner.GetInitiator(wrapType) });
                        }
                        else
                        {
                            // The helper names have their own spelling and must be called as
                            // written.
                            result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "The {0} of {1} and {2} was temporarily {3} by {4} by {5}.",
                                new String[] { SubjectInfo.GetEffectSectionInfoText(wrapType), FirstTargetRelationshipEntity(wrapType), SecondTergetRelationshipEntity(wrapType), Magnitude < 0 ? "decreased" : "increased", magnitude.ToString(), Owner.GetInitiator(wrapType) });
                        }
                    }
                    break;
                default:
                    // Non-relationship statistics name the mandatory targets and end with the
                    // record owner's initiator as the cause.
                    result += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} {1} was temporarily {2} by {3} by {4}.",
                        new String[] { GetMandatoryTargetsSectionText(wrapType), SubjectInfo.GetEffectSectionInfoText(wrapType), Magnitude < 0 ? "decreased" : "increased", magnitude.ToString(), Owner.GetInitiator(wrapType) });
                    break;
            }

            // Perk effect text always comes last, after whichever sentence was chosen.
            result += GetSecondSectionPerksEffectsFeedbackText(wrapType);

            return result;
        }

        /// <summary>
        /// The cast throws if TargetInfo is not a TwoEntitiesEffectSectionInfo; the only call sits
        /// behind the type check above.
        /// </summary>
        private string NotPlayerTargetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            var targetInfo = (TwoEntitiesEffectSectionInfo)TargetInfo;

            // If the player is the first entity, the second one is named; otherwise the first is
            // named, even if neither is the player.
            if (targetInfo.FirstEntity == Repository.Game.SystemObjects.Player)
                return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.SecondEntityGuid);
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.FirstEntityGuid);
        }

        private string FirstTargetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            var targetInfo = (TwoEntitiesEffectSectionInfo)TargetInfo;

            // The player is shown as "yourself" instead of being wrapped as an entity link.
            if (targetInfo.FirstEntity == Repository.Game.SystemObjects.Player)
                return "yourself";
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.FirstEntityGuid);
        }

        private string SecondTergetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            var targetInfo = (TwoEntitiesEffectSectionInfo)TargetInfo;

            // This does the same check as the first-entity helper, applied to the second entity,
            // so either side can be shown as "yourself".
            if (targetInfo.SecondEntity == Repository.Game.SystemObjects.Player)
                return "yourself";
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.SecondEntityGuid);
        }
    }
}

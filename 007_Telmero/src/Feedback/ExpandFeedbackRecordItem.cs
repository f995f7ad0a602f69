/*
 * Builds the feedback sentences for an effect that changed a statistic. One sentence is in the
 * player's own voice, and one is in the passive voice and names the initiator. The wording depends
 * on which statistic key the subject title maps to, and relationship statistics name the two
 * related entities. Both methods append the perk feedback text at the end. A Value of zero or less
 * selects the "already at maximum" messages, or no sentence at all.
 */
namespace Telmero.Feedback
{
    using Telmero.Resolving;
    using Telmero.Statistic;
    using Telmero.Storage;
    using ContentModel;
    using System;

    public class ExpandFeedbackRecordItem : CollectionFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string firstSectionEffectFeedbackText = base.GetFirstSectionEffectFeedbackText(wrapType);
            // The sign of Magnitude picks "decreased" or "increased" and the absolute value is
            // printed, so -3 reads as "decreased ... by 3". Zero reads as "increased ... by 0".
            int absoluteMagnitude = Math.Abs(base.Magnitude);
            StatisticKey statisticKey = TerminalNodeHelper.GetStatisticKey(base.SubjectInfo.Title);
            if (base.Value > 0)
            {
                switch (statisticKey)
                {
                    // All three relationship keys share the "the {subject} {target}" wording,
                    // where the target text names the pair.
                    case StatisticKey.RelationshipLevel:
                    case StatisticKey.RelationshipMaximum:
                    case StatisticKey.RelationshipMinimum:
                        firstSectionEffectFeedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have {0} the {1} {2} by {3}.", new string[] { base.Magnitude < 0 ? "decreased" : "increased", base.SubjectInfo.GetEffectSectionInfoText(wrapType), base.TargetInfo.GetEffectSectionInfoText(wrapType), absoluteMagnitude.ToString() });
                        break;

                    default:
                        firstSectionEffectFeedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You {0} {1} {2} by {3}.", new string[] { base.Magnitude < 0 ? "decreased" : "increased", this.GetMandatoryTargetsSectionText(wrapType), base.SubjectInfo.GetEffectSectionInfoText(wrapType), absoluteMagnitude.ToString() });
                        break;
                }
            }
            else
            {
                // Only RelationshipLevel, the two skill keys and StudyLevel have a message here.
                // Every other key, including RelationshipMaximum and RelationshipMinimum, adds
                // nothing beyond the base and perk text.
                switch (statisticKey)
                {
                    case StatisticKey.RelationshipLevel:
                        firstSectionEffectFeedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You tried to increase the Relationship between {0}, but it is already at maximum.", new string[] { base.TargetInfo.GetEffectSectionInfoText(wrapType) });
                        break;

                    case StatisticKey.SkillLevel:
                    case StatisticKey.SkillStep:
                        firstSectionEffectFeedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You tried to increase your {0}, but you are already at maximum.", new string[] { base.SubjectInfo.GetEffectSectionInfoText(wrapType) });
                        break;

                    case StatisticKey.StudyLevel:
                        firstSectionEffectFeedbackText += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You tried to increase your Study Level in {0}, but you are already at maximum.", new string[] { base.SubjectInfo.GetEffectSectionInfoText(wrapType) });
                        break;
                }
            }
            return (firstSectionEffectFeedbackText + this.GetFirstSectionPerksEffectsFeedbackText(wrapType));
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string secondSectionEffectFeedbackText = base.GetSecondSectionEffectFeedbackText(wrapType);
            int absoluteMagnitude = Math.Abs(base.Magnitude);
            StatisticKey statisticKey = TerminalNodeHelper.GetStatisticKey(base.SubjectInfo.Title);
            if (base.Value > 0)
            {
                switch (statisticKey)
                {
                    case StatisticKey.RelationshipLevel:
                    case StatisticKey.RelationshipMaximum:
                    case StatisticKey.RelationshipMinimum:
                        // The pair wording needs a TwoEntitiesEffectSectionInfo, because the
                        // helpers below cast TargetInfo to it. With any other target info, the
                        // break leads to the shared return at the end with no change sentence.
                        if (!(base.TargetInfo is TwoEntitiesEffectSectionInfo))
                        {
                            break;
                        }
                        // When the player is one of the targets, the sentence is addressed to
                        // them. It names only the other entity of the pair and the initiator.
                        if (base.IsPlayerInTargets)
                        {
                            return (secondSectionEffectFeedbackText + FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "Your {0} with {1} was {2} by {3} by {4}.", new string[] { base.SubjectInfo.GetEffectSectionInfoText(wrapType), this.NotPlayerTargetRelationshipEntity(wrapType), base.Magnitude < 0 ? "decreased" : "increased", absoluteMagnitude.ToString(), base.Owner.GetInitiator(wrapType) }) + this.GetSecondSectionPerksEffectsFeedbackText(wrapType));
                        }
                        // Otherwise both entities of the pair are named in order, followed by the
                        // direction, the amount and the initiator.
                        return (secondSectionEffectFeedbackText + FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "The {0} of {1} and {2} was {3} by {4} by {5}.", new string[] { base.SubjectInfo.GetEffectSectionInfoText(wrapType), this.FirstTargetRelationshipEntity(wrapType), this.SecondTergetRelationshipEntity(wrapType), base.Magnitude < 0 ? "decreased" : "increased", absoluteMagnitude.ToString(), base.Owner.GetInitiator(wrapType) }) + this.GetSecondSectionPerksEffectsFeedbackText(wrapType));

                    default:
                        return (secondSectionEffectFeedbackText + FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} {1} was {2} by {3} by {4}.", new string[] { this.GetMandatoryTargetsSectionText(wrapType), base.SubjectInfo.GetEffectSectionInfoText(wrapType), base.Magnitude < 0 ? "decreased" : "increased", absoluteMagnitude.ToString(), base.Owner.GetInitiator(wrapType) }) + this.GetSecondSectionPerksEffectsFeedbackText(wrapType));
                }
            }
            // Reached when Value is zero or less, and for relationship keys whose target info is
            // not a pair.
            return (secondSectionEffectFeedbackText + this.GetSecondSectionPerksEffectsFeedbackText(wrapType));
        }

        /// <summary>
        /// Returns "yourself" when the first entity of the pair is the player, otherwise the
        /// wrapped first entity. If TargetInfo is not a TwoEntitiesEffectSectionInfo, the cast
        /// throws.
        /// </summary>
        private string FirstTargetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            TwoEntitiesEffectSectionInfo targetInfo = (TwoEntitiesEffectSectionInfo) base.TargetInfo;
            if (targetInfo.FirstEntity == Repository.Game.SystemObjects.Player)
            {
                return "yourself";
            }
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.FirstEntityGuid);
        }

        /// <summary>
        /// Returns the second entity when the player is first, otherwise the first. When the player
        /// is second, the first entity is also the other one, so both cases name the non-player
        /// side.
        /// </summary>
        private string NotPlayerTargetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            TwoEntitiesEffectSectionInfo targetInfo = (TwoEntitiesEffectSectionInfo) base.TargetInfo;
            if (targetInfo.FirstEntity == Repository.Game.SystemObjects.Player)
            {
                return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.SecondEntityGuid);
            }
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.FirstEntityGuid);
        }

        /// <summary>
        /// Mirrors FirstTargetRelationshipEntity for the second entity of the pair, substituting
        /// "yourself" when it is the player.
        /// </summary>
        private string SecondTergetRelationshipEntity(FeedbackWrapTextType wrapType)
        {
            TwoEntitiesEffectSectionInfo targetInfo = (TwoEntitiesEffectSectionInfo) base.TargetInfo;
            if (targetInfo.SecondEntity == Repository.Game.SystemObjects.Player)
            {
                return "yourself";
            }
            return FeedbackXmlHelper.WrapEntity(wrapType, targetInfo.SecondEntityGuid);
        }
    }
}

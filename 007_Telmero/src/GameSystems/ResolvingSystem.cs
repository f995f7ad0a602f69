/*
 * Turns an effect's selection trees (target, subject, object and condition items) into resolved
 * entities, and reports how far it got through a ResolveStatus. Each Resolve overload builds a
 * SelectionResolver from an initiator, the rule for the effect type and a choice selector, then
 * resolves sections in target, subject, object order. In the effect-level overload, the target and
 * subject share a ResolveProcessingState, so entities chosen earlier are passed to later sections.
 * A section that resolves to null fails the effect unless its tree holds a ChoiceOf node; then the
 * status becomes Partially or NeedConfirmation instead. The PlayerStepChoice overload fills the
 * missing sections into an existing ResolvingInfo, and GetFriendlyText turns resolved sections
 * back into short display phrases.
 */
using System;
using System.Collections.Generic;
using Telmero.Feedback;
using Telmero.Effects;
using Telmero.Resolving.Rules;
using Telmero.Resolving.Strategy;
using Telmero.Storage;
using Telmero.Resolving;
using Storage;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Statistic;
using System.Linq;

namespace Telmero.GameSystems
{
    [System.Serializable()]
    public class ResolvingSystem : BaseSystem
    {
        public static bool IsChoiceOfSection(SelectionItem item)
        {
            return IsSectionOfType(item, SelectionNodeType.ChoiceOf);
        }

        public static bool IsRandomOfSection(SelectionItem item)
        {
            return IsSectionOfType(item, SelectionNodeType.RandomOf);
        }

        /// <summary>
        /// Walks from the last node of the parsed path up through each parent. The item counts as a
        /// section of the given type if that node or any ancestor has the type. A null item or an
        /// unparseable path gives false.
        /// </summary>
        private static bool IsSectionOfType(SelectionItem item, SelectionNodeType nodeType)
        {
            if (item == null)
            {
                return false;
            }

            SelectionInfo selectionInfo = SelectionItemHelper.ParsePath(item, true);
            if (selectionInfo == null)
            {
                return false;
            }

            NodeItem nodeItem = selectionInfo.LastNodeItem;
            do
            {
                if (nodeItem.Node.NodeType == nodeType)
                {
                    return true;
                }

                nodeItem = nodeItem.ParentNodeItem;                
            }
            while(nodeItem != null);

            return false;
        }

        /// <summary>
        /// Fills only the sections the choice still needs into the effect's existing ResolvingInfo,
        /// rather than creating a new one. The current player is always the initiator, whoever owns
        /// the effect.
        /// </summary>
        public void Resolve(PlayerStepChoice choice)
        {
            Character player = Storage.Repository.Game.SystemObjects.Player;

            IResolverChoiceSelector resultSelector = GetSelector(player, choice.EffectEx.Effect);
            EffectResolvingInfo effectResolvingInfo = choice.EffectEx.ResolvingInfo;

            SelectionResolver selectionResolver = new SelectionResolver(player,
                ResolveRuleProvider.GetRule(choice.EffectEx.Effect.EffectType), resultSelector, choice.EffectEx);

            // Each section that resolves to nothing, or to an incomplete relation, sets the status
            // to Failure; a later section that succeeds does not set it back to Success.
            if (choice.NeedSectionToResolveEx(ResolveSection.Target))
            {
                effectResolvingInfo.Target = selectionResolver.Resolve(
                    ResolveSection.Target,
                    choice.EffectEx.Effect.Target,
                    choice.EffectEx.Owner);
                effectResolvingInfo.Status = CheckResolveFailure(effectResolvingInfo.Target, effectResolvingInfo.Status);
            }

            if (choice.NeedSectionToResolveEx(ResolveSection.Subject))
            {
                effectResolvingInfo.Subject = selectionResolver.Resolve(
                    ResolveSection.Subject,
                    choice.EffectEx.Effect.Subject,
                    choice.EffectEx.Owner); 
                effectResolvingInfo.Status = CheckResolveFailure(effectResolvingInfo.Subject, effectResolvingInfo.Status);
            }

            if (choice.NeedSectionToResolveEx(ResolveSection.Object))
            {
                effectResolvingInfo.Object = selectionResolver.Resolve(
                    ResolveSection.Object,
                    choice.EffectEx.Effect.Object,
                    choice.EffectEx.Owner); 
                effectResolvingInfo.Status = CheckResolveFailure(effectResolvingInfo.Object, effectResolvingInfo.Status);
            }
            
            // Failure and Partially are kept; any other status, including one left untouched
            // because no section was needed, becomes Success.
            if (effectResolvingInfo.Status != ResolveStatus.Failure && effectResolvingInfo.Status != ResolveStatus.Partially)
            {
                effectResolvingInfo.Status = ResolveStatus.Success;
            }

            // Test DefineTarget
            if ((choice.EffectEx.Owner.DefaultTarget.EffectEx != null) &&
                (choice.EffectEx.Effect == choice.EffectEx.Owner.DefaultTarget.EffectEx.Effect))
            {
                // When this effect is the one the owner's default target is tied to, the resolved
                // info is handed to that default target and the postponed default target is set.
                // The resolution status is not checked first.
                choice.EffectEx.Owner.DefaultTarget.SetResolvingInfo(choice.EffectEx);
                choice.EffectEx.Owner.SetPostponedDefaultTarget();
            }
        }


        /// <summary>
        /// Failure for a null result, for a result with neither terminal node nor entity, or for a
        /// relation missing either entity; an incoming Failure status is kept.
        /// </summary>
        private ResolveStatus CheckResolveFailure(SelectionItemResolveInfo resolveInfo, 
            ResolveStatus resolveStatus)
        {
            if (resolveInfo == null)
            {
                return ResolveStatus.Failure;
            }

            if ((resolveInfo.TerminalNode == null) && (resolveInfo.Entity == null))
            {
                return ResolveStatus.Failure;
            }

            if (resolveInfo is SelectionRelationItemResolveInfo)
            {
                SelectionRelationItemResolveInfo relationResolveInfo =
                    resolveInfo as SelectionRelationItemResolveInfo;
                if ((relationResolveInfo.Entity == null) ||
                    (relationResolveInfo.SecondEntity == null))
                {
                    return ResolveStatus.Failure;
                }
            }
            // A valid result turns any incoming status other than Failure into Success; for
            // example an incoming Partially with a complete entity comes back as Success.
            return (resolveStatus == ResolveStatus.Failure) ? ResolveStatus.Failure : ResolveStatus.Success;
        }

        /// <summary>
        /// Same as the four-argument overload with no EffectEx, so the selector and resolver work
        /// without an effect wrapper.
        /// </summary>
        public EffectResolvingInfo Resolve(PersonalizedActor initiator, Effect effect, PrerequisiteWrapperBase action)
        {
            return Resolve(initiator, effect, null, action);
        }

        /// <summary>
        /// The result is created and saved in RootDB before anything is resolved, so it exists even
        /// when an early Failure return leaves later sections empty. The status starts as
        /// Unresolved. Each non-ChoiceOf section that resolves to null returns Failure at once.
        /// </summary>
        public EffectResolvingInfo Resolve(PersonalizedActor initiator, Effect effect, EffectEx effectEx, PrerequisiteWrapperBase action)
        {
            IResolverChoiceSelector selector = GetSelector(initiator, effect);

            EffectMetaInfo effectMetaInfo = EffectMetaInfoProvider.GetEffectMetaInfo(effect.EffectType);
            EffectResolvingInfo result = Repository.Game.RootDB.CreateAndSaveObject<EffectResolvingInfo>();
            result.EffectType = effect.EffectType;

            SelectionResolver selectionResolver = new SelectionResolver(initiator,
                ResolveRuleProvider.GetRule(effect.EffectType), selector, effectEx);

            result.Status = ResolveStatus.Unresolved;
            StatisticKey selectedKeyStatistic = StatisticKey.Unknown;

            // resolving stage temp data
            ResolveProcessingState progressState = new ResolveProcessingState();

            SelectionItemResolveInfo targetSection;
            // A null target tree is not an error here: the status becomes Partially and resolution
            // carries on with the subject.
            if (effectMetaInfo.TargetSection.Enable)
            {
                if (selectedKeyStatistic == StatisticKey.Range && Repository.Game.CombatSystem.IsCombat)
                {
                    result.Target =  SelectionRelationItemResolveInfo.Create(Repository.Game.CombatSystem.Challenger.Actor, null,
                        Repository.Game.CombatSystem.Challenged.Actor, null, null, string.Empty);
                }
                else if (effect.Target != null)
                {
                    targetSection = selectionResolver.Resolve(ResolveSection.Target, effect.Target, action, progressState);
                    if (targetSection == null)
                    {
                        if (IsChoiceOfSection(effect.Target))
                        {
                            result.Status = ResolveStatus.Partially;
                        }
                        else
                        {
                            result.Status = ResolveStatus.Failure;
                            return result;
                        }
                    }
                    result.Target = targetSection;
                }
                else
                {
                    result.Status = ResolveStatus.Partially;
                }

                // Makes the chosen target entity available to the subject resolution through the
                // shared progress state.
                if (result.Target != null)
                {
                    progressState.Sections[ResolveSection.Target] = result.Target.Entity;
                }
            }

            if (effectMetaInfo.SubjectSection.Enable)
            {
                SelectionItemResolveInfo subjectSection = selectionResolver.Resolve(ResolveSection.Subject, effect.Subject, action, progressState);
                if (subjectSection == null)
                {
                    if (IsChoiceOfSection(effect.Subject))
                    {
                        result.Status = ResolveStatus.Partially;
                    }
                    else
                    {
                        result.Status = ResolveStatus.Failure;
                        return result;
                    }
                }

                result.Subject = subjectSection;

                if (subjectSection != null)
                {
                    // Likewise exposes the subject entity, and a terminal node on the subject sets
                    // the statistic key from its terminal type.
                    progressState.Sections[ResolveSection.Subject] = result.Subject.Entity;

                    if (subjectSection.TerminalNode != null)
                    {
                        selectedKeyStatistic = TerminalNodeHelper.GetStatisticKey(result.Subject.TerminalNode.TerminalType);
                    }
                }
            }

            // The object is resolved only when enabled and present, and without the shared
            // progress state.
            if (effectMetaInfo.ObjectSection.Enable && effect.Object != null)
            {
                SelectionItemResolveInfo objectSection = selectionResolver.Resolve(ResolveSection.Object, effect.Object, action);
                if (objectSection == null)
                {
                    if (IsChoiceOfSection(effect.Object))
                    {
                        // A missing ChoiceOf object keeps an existing Partially; otherwise it
                        // marks the result NeedConfirmation.
                        result.Status = (result.Status == ResolveStatus.Partially) ?
                                            result.Status : ResolveStatus.NeedConfirmation;
                    }
                    else
                    {
                        result.Status = ResolveStatus.Failure;
                        return result;
                    }
                }

                result.Object = objectSection;
            }

            CharacterSystem characterSystem = Repository.Game.CharacterSystem;
            // Condition sections are resolved only when the initiator is in a combat context, and
            // the initiator is then cast to Character.
            if (characterSystem.IsCombatContext(initiator))
            {                
                ResolveConditions(result, (Character)initiator, effect, action);
            }

            // Only Partially survives; any other status that reaches this point is reported as
            // Success.
            if (result.Status != ResolveStatus.Partially)
            {
                result.Status = ResolveStatus.Success;
            }

            return result;
        }

        /// <summary>
        /// Resolves a lone item as a Condition section under the default rule, with no choice
        /// selector and no effect wrapper; a null item gives null.
        /// </summary>
        public SelectionItemResolveInfo Resolve(PersonalizedActor initiator, SelectionItem selectionItem, PrerequisiteWrapperBase action)
        {
            if (selectionItem == null)
            {
                return null;
            }

            SelectionResolver selectionResolver = new SelectionResolver(initiator,
                new DefaultResolveRule(), null, null);

            SelectionItemResolveInfo result = selectionResolver.Resolve(ResolveSection.Condition, selectionItem, action);

            return result;
        }
        
        /// <summary>
        /// Resolves an actor with no section and no action, passing resolvedEntities through to
        /// SelectionResolver.ResolveActor.
        /// </summary>
        public SelectionItemResolveInfo ResolveActor(Player player, SelectionItem selectionItem, List<PersistEntity> resolvedEntities)
		{
			if (selectionItem == null)
            {
                return null;
            }

            SelectionResolver selectionResolver = new SelectionResolver(player,
                new DefaultResolveRule(), null, null);

            SelectionItemResolveInfo result = selectionResolver.ResolveActor(ResolveSection.None, selectionItem, null, resolvedEntities);

            return result;
		}

        /// <summary>
        /// Resolves with neither initiator nor action.
        /// </summary>
        public SelectionItemResolveInfo Resolve(SelectionItem selectionItem)
        {
            if (selectionItem == null)
            {
                return null;
            }

            return Resolve(null, selectionItem, null);
        }

        public string GetFriendlyText(EffectEx effectEx, ResolveSection section)
        {
            switch (section)
            {
                case ResolveSection.Subject:
                    return GetFriendlyText(effectEx.ResolvingInfo.Subject);                    
                case ResolveSection.Object:
                    return GetFriendlyText(effectEx.ResolvingInfo.Object);                    
                case ResolveSection.Target:
                    // During a Rimbal game the target text is the player's team name, whatever the
                    // resolved target holds.
                    if (Storage.Repository.Game.RimbalSystem.IsRimbal)
                    {
                        return Storage.Repository.Game.RimbalSystem.CurrentGame.PlayerTeam.DisplayName;
                    }
                    return GetFriendlyText(effectEx.ResolvingInfo.Target);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// For presence info, the last owner entity acts as the parent and the first present entity
        /// picks the wording. For example, FeedbackType "Rival Students" in a Clique named "Reds"
        /// gives "Rival Students in Reds", then "Students in Reds", then "Rivals in Reds". A
        /// relation gives "between A and B". An info with no entity uses its terminal node text,
        /// and anything else uses the entity's display name.
        /// </summary>
        public string GetFriendlyText(SelectionItemResolveInfo sectionInfo)
        {
            if (sectionInfo == null)
            {
                return string.Empty;
            }

            if (sectionInfo is SelectionPresenceItemResolveInfo)
            {
                SelectionPresenceItemResolveInfo presenceInfo = (SelectionPresenceItemResolveInfo)sectionInfo;

                PersistEntity parentEntity = null;
                if (presenceInfo.OwnerEntityList.Count > 0)
                {
                    // With an empty owner list parentEntity stays null and every branch falls back
                    // to its generic wording.
                    parentEntity = presenceInfo.OwnerEntityList[presenceInfo.OwnerEntityList.Count - 1];
                }

                if (presenceInfo.PresenceSelectionList.Count > 0)
                {
                    PersistEntity presentEntity = presenceInfo.PresenceSelectionList[0];

                    if (presentEntity is Character)
                    {
                        string text = "Students";
                        if(string.IsNullOrEmpty(presenceInfo.FeedbackType) == false)
                        {
                            text = presenceInfo.FeedbackType;
                        }

                        string friendlyText;
                        if ((parentEntity is College) || (parentEntity is Clazz))
                        {
                            friendlyText = string.Format("{0} of {1}", text, parentEntity.DisplayName);
                        }
                        else if(parentEntity is Clique)
                        {
                            friendlyText = string.Format("{0} in {1}", text, parentEntity.DisplayName);
                        }
                        else
                        {
                            friendlyText = string.Format("{0}", text);
                        }
                        
                        // Any text containing "Rival" has "Rival " removed and "Students" replaced
                        // by "Rivals".
                        if(friendlyText.Contains("Rival"))
                        {
                            friendlyText = friendlyText.Replace("Rival ", string.Empty);
                            friendlyText = friendlyText.Replace("Students", "Rivals");
                        }

                        return friendlyText;
                    }
                    else if (presentEntity is Familiar)
                    {
                        if (parentEntity is College)
                        {
                            return string.Format("All Familiars of {0}", parentEntity.DisplayName);
                        }
                        else if ((parentEntity is FamiliarType) || (parentEntity is BreedType))
                        {
                            return string.Format("All {0} Familiars", parentEntity.DisplayName);
                        }
                        return "All Familiars";
                    }
                    else if (presentEntity is Monster)
                    {
                        if (parentEntity is MonsterType)
                        {
                            return string.Format("{0} Monsters", parentEntity.DisplayName);
                        }
                        return "All Monsters";
                    }
                    else if (presentEntity is Item)
                    {
                        if (parentEntity is ItemType)
                        {
                            return string.Format("{0} Items", parentEntity.DisplayName);
                        }
                        else if (string.IsNullOrEmpty(presenceInfo.FeedbackType) == false)
                        {
                            return presenceInfo.FeedbackType;
                        }
                        return "All Items";
                    }
                    else if (presentEntity is Spell)
                    {
                        // A spell under a SpellType with no FeedbackType falls through to the
                        // empty string at the end.
                        if (parentEntity is SpellType)
                        {
                            if (string.IsNullOrEmpty(presenceInfo.FeedbackType) == false)
                            {
                                return string.Format("{0} of Type {1}", presenceInfo.FeedbackType, parentEntity.DisplayName);
                            }
                        }
                        else
                        {
                            return "All Spells";
                        }
                    }
                }
            }
            else if (sectionInfo is SelectionRelationItemResolveInfo)
            {
                return string.Format("between {0} and {1}", sectionInfo.Entity.DisplayName, (sectionInfo as SelectionRelationItemResolveInfo).SecondEntity.DisplayName);
            }
            else if (sectionInfo.Entity == null)
            {
                if(sectionInfo.TerminalNode != null)
                {
                    return sectionInfo.TerminalNode.Text;
                }
            }
            else
            {
                return sectionInfo.Entity.DisplayName;
            }
            // Reached for empty presence lists, for a first entity of none of the listed kinds,
            // and for an entity-less info without a terminal node.
            return string.Empty;
        }

        /// <summary>
        /// Each condition branch that is present is resolved through the single-item overload, so
        /// as a Condition section under the default rule.
        /// </summary>
        private void ResolveConditions(EffectResolvingInfo result, Character initiator, Effect effect, PrerequisiteWrapperBase action)
        {

            if (effect.Condition.Subject != null)
            {
                result.SubjectCondition = Resolve(initiator, effect.Condition.Subject, action);
            }
            if (effect.Condition.Target != null)
            {
                result.TargetCondition = Resolve(initiator, effect.Condition.Target, action);
            }
        }

        /// <summary>
        /// The selector depends only on the initiator and the effect type, through
        /// ChoiceSelectorFactory.
        /// </summary>
        private IResolverChoiceSelector GetSelector(PersonalizedActor initiator, Effect effect)
        {
            return ChoiceSelectorFactory.GetSelector(initiator, effect.EffectType);
        }
    }
}

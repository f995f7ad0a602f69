/*
 * Applies an increase effect by taking the compiled increase from the execution context and
 * raising whatever its resolved subject names on its resolved targets. An attribute subject maps
 * straight to one statistic key. Any other subject uses its terminal node to pick a key, and a
 * switch sends that key either to a direct statistic change or to the game system that owns the
 * value. Per-target cases keep the last non-failure result, so one success among many targets
 * makes the effect succeed. Two private helpers make the direct change and redirect action
 * entities to a synchronizing entity.
 */
using System;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Storage;
using Storage;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Statistic;
using Attribute = ContentModel.Attribute;

namespace Telmero.Effects
{
    /// <summary>
    /// Provides functionality for increase framework entities in repository.
    /// </summary>
    [Serializable]
    public class IncreaseImpl : EffectImpl
    {
        /// <summary>
        /// Executes one effect request in a game play.
        /// </summary>
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // The context is cast without a check, so a compiled context of any other type throws
            // InvalidCastException here rather than returning a failure.
            IncreaseEffectEx increase = (IncreaseEffectEx)innerContext.CompiledContext;
            // Both the resolved target and the resolved subject are required; if either is
            // missing, the whole effect fails before any entity is touched.
            if (increase.ResolvingInfo.Target == null || increase.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            // An attribute subject takes a fixed path that needs no terminal node. A subject whose
            // entity is anything else, or null, falls through to the terminal-node switch below.
            if (increase.ResolvingInfo.Subject.Entity != null && increase.ResolvingInfo.Subject.Entity is Attribute)
            {
                AttributeType attributeType = ((Attribute)(increase.ResolvingInfo.Subject.Entity)).Type;
                // The attribute's type alone picks the statistic, so every target is raised on the
                // same key.
                StatisticKey assotiatedStatisticKey = StatisticKeyHelper.GetAttributeStatisticKey(attributeType);
                                
                foreach (PersistEntity target in increase.Targets)
                {
                    // The helper's result is not checked, and each target is changed in turn.
                    // Fitness also raises VitalityMaximum by twice the magnitude on attributed
                    // actors: a magnitude of 3 adds 3 to Fitness and 6 to VitalityMaximum.
                    IncreaseStatistic(target, assotiatedStatisticKey, innerContext.Condition, increase.Magnitude);
                    if (assotiatedStatisticKey == StatisticKey.Fitness && target is AttributedActor)
                        Repository.Game.StatisticSystem.GetEntityStatistic(target).ChangeValue(StatisticKey.VitalityMaximum, innerContext.Condition, increase.Magnitude * 2);                    
                }
            }
            else
            {
                // With no terminal node the switch is skipped and the method reaches the final
                // Success return without changing anything.
                ISelectionTerminalNode terminalNode = increase.ResolvingInfo.Subject.TerminalNode;
                if (terminalNode != null)
                {
                    StatisticKey statisticKey = TerminalNodeHelper.GetStatisticKey(terminalNode.TerminalType);
                    // Starts as failure, so a per-target case reports failure when its target list
                    // is empty or when every call fails.
                    SystemExecutionResult executionResult = SystemExecutionResult.DefaultFailure;
                    switch (statisticKey)
                    {
                        // Keys with no increase handling here end the effect as a failure.
                        case StatisticKey.Unknown:
                            return SystemExecutionResult.DefaultFailure;
                        case StatisticKey.Money:
                            return SystemExecutionResult.DefaultFailure;
                        case StatisticKey.Bond:
                            // Each target is passed as a Character, so a target of any other type
                            // reaches the familiar system as null.
                            foreach (PersistEntity target in increase.Targets)
                            {
                                var result = Repository.Game.FamiliarSystem.IncreaseBondSkillLevel(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.Magnitude,
                                    innerContext.Condition,
                                    increase);

                                // Only a non-failure result replaces the running result. A later
                                // failing target therefore cannot undo an earlier success, and the
                                // last non-failure result is the one returned.
                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        case StatisticKey.BondMaximum:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // Same per-target pattern as the bond level, except that the
                                // compiled effect itself is not passed on.
                                var result = Repository.Game.FamiliarSystem.IncreaseBondSkillMaximum(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        // This case always reports Success, even when no target could be resolved
                        // and no bonus was added.
                        case StatisticKey.Bonus:
                            // With no resolved targets, the bonus target is derived from the
                            // target's terminal node instead. An attribute node yields the shared
                            // attribute entity for that attribute type, and an effect node yields
                            // the effect type itself, which is not a persisted entity.
                            if (increase.Targets.Count == 0)
                            {
                                if (increase.ResolvingInfo.Target.TerminalNode != null)
                                {
                                    Object target = null;
                                    if (TerminalNodeHelper.IsAttributeTerminalNode(increase.ResolvingInfo.Target.TerminalNode.TerminalType))
                                    {
                                        AttributeType type = TerminalNodeHelper.GetAttributeType(increase.ResolvingInfo.Target.TerminalNode.TerminalType);
                                        target = Repository.Game.SystemObjects.GetAttributeEntity(type);
                                    }
                                    else if (TerminalNodeHelper.IsEffectTerminalNode(increase.ResolvingInfo.Target.TerminalNode.TerminalType))
                                    {
                                        target = TerminalNodeHelper.GetEffectType(increase.ResolvingInfo.Target.TerminalNode.TerminalType);
                                    }

                                    // A terminal node that is neither an attribute nor an effect
                                    // node leaves the target null, and no bonus is added.
                                    if (target != null)
                                        Repository.Game.RollSystem.BonusSystem.AddBonus(innerContext.Initiator, target, increase.Magnitude, innerContext.Condition);
                                }
                            }
                            else
                            {
                                foreach (PersistEntity target in increase.Targets)
                                {
                                    object targetEntity;
                                    // Attribute targets are swapped for the shared attribute
                                    // entity of the same type, so the bonus lands on that entity
                                    // rather than on the particular attribute instance. All other
                                    // targets receive the bonus directly.
                                    if (target is Attribute)
                                    {
                                        AttributeType type = ((Attribute)target).Type;
                                        targetEntity = Repository.Game.SystemObjects.GetAttributeEntity(type);
                                    }
                                    else
                                        targetEntity = target;

                                    Repository.Game.RollSystem.BonusSystem.AddBonus(innerContext.Initiator, targetEntity, increase.Magnitude, innerContext.Condition);
                                }
                            }
                            return SystemExecutionResult.Success;
                        // The four keys share one path: action entities are handled by
                        // IncreaseValue, and the entity kinds listed below get a plain statistic
                        // change.
                        case StatisticKey.Duration:
                        case StatisticKey.ChanceOfDiscovery:
                        case StatisticKey.ChanceOfFailure:
                        case StatisticKey.ChanceOfSuccess:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // The first action entity in the list ends the loop with its own
                                // result. Targets after it are not processed, while earlier
                                // targets of the listed kinds have already been changed.
                                if (target is ActionEntityBase) {
                                    return IncreaseValue(target, increase, innerContext.Condition, statisticKey);
                                }
                                else if (target is Character || target is Familiar || target is Monster || target is ItemInstance || target is Location)
                                {
                                    // Only characters, familiars, monsters, item instances and
                                    // locations are changed here; targets of any other type are
                                    // skipped silently.
                                    IncreaseStatistic(target, statisticKey, innerContext.Condition, increase.Magnitude);
                                }
                            }
                            return SystemExecutionResult.Success;
                        case StatisticKey.Charge:
                            // Charge and durability work on the resolved target info rather than
                            // the Targets list, and they take the initiator from the compiled
                            // effect rather than the context. The charge calls take the condition
                            // before the magnitude, while the inventory calls below take the
                            // magnitude first.
                            return Repository.Game.ChargeSystem.IncreaseCharge(
                                increase.Initiator,
                                increase.ResolvingInfo.Target,
                                innerContext.Condition,
                                increase.Magnitude);
                        case StatisticKey.ChargeMaximum:
                            return Repository.Game.ChargeSystem.IncreaseChargeMaximum(
                                increase.Initiator,
                                increase.ResolvingInfo.Target,
                                innerContext.Condition,
                                increase.Magnitude);
                        case StatisticKey.Durability:
                            return Repository.Game.InventorySystem.IncreaseDurability(
                                increase.Initiator,
                                increase.ResolvingInfo.Target,
                                increase.Magnitude,
                                innerContext.Condition);
                        case StatisticKey.DurabilityMaximum:
                            return Repository.Game.InventorySystem.IncreaseDurabilityMaximum(
                                increase.Initiator,
                                increase.ResolvingInfo.Target,
                                increase.Magnitude,
                                innerContext.Condition);
                        case StatisticKey.RelationshipLevel:
                            // Relationship keys need relation resolve info that carries both
                            // actors, and any other kind of resolve info fails. Both entities are
                            // cast to Actor, so a non-actor entity throws InvalidCastException.
                            if (increase.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                            {
                                return Repository.Game.RelationshipSystem.IncreaseRelationshipLevel(
                                    (Actor)increase.ResolvingInfo.Target.Entity,
                                    (Actor)((SelectionRelationItemResolveInfo)increase.ResolvingInfo.Target).SecondEntity,
                                    increase.Magnitude,
                                    innerContext.Condition);
                            }
                            else
                                return SystemExecutionResult.DefaultFailure;
                        case StatisticKey.RelationshipMaximum:
                            if (increase.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                            {
                                return Repository.Game.RelationshipSystem.IncreaseRelationshipMaximum(
                                    (Actor)increase.ResolvingInfo.Target.Entity,
                                    (Actor)((SelectionRelationItemResolveInfo)increase.ResolvingInfo.Target).SecondEntity,
                                    increase.Magnitude,
                                    innerContext.Condition);
                            }
                            else
                                return SystemExecutionResult.DefaultFailure;
                        case StatisticKey.RelationshipMinimum:
                            if (increase.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                            {
                                return Repository.Game.RelationshipSystem.IncreaseRelationshipMinimum(
                                    (Actor)increase.ResolvingInfo.Target.Entity,
                                    (Actor)((SelectionRelationItemResolveInfo)increase.ResolvingInfo.Target).SecondEntity,
                                    increase.Magnitude,
                                    innerContext.Condition);
                            }
                            else
                                return SystemExecutionResult.DefaultFailure;
                        case StatisticKey.SkillLevel:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                Skill skill = null;
                                // The skill comes from the subject, either a Skill or the Skill
                                // behind an ActorSkill. Because the subject is the same for every
                                // target, a null skill skips every target, and the case then
                                // returns failure.
                                if (increase.ResolvingInfo.Subject.Entity is Skill)
                                    skill = increase.ResolvingInfo.Subject.Entity as Skill;
                                else if (increase.ResolvingInfo.Subject.Entity is ActorSkill)
                                    skill = ((ActorSkill)increase.ResolvingInfo.Subject.Entity).Skill;

                                if (skill != null)
                                {
                                    // An actor without the skill is given it first, so
                                    // IncreaseLevel has an entry to raise. Characters go through
                                    // the information system; other actors get the skill added at
                                    // level 0.
                                    if (Repository.Game.SkillSystem.GetActorSkill(target as AttributedActor, skill) == null)
                                    {
                                        if (target is Character)
                                        {
                                            Repository.Game.InformationSystem.Inform(innerContext.Initiator, target as Character, skill);
                                        }
                                        else
                                        {
                                            Repository.Game.SkillSystem.AddSkill(innerContext.Initiator, target as AttributedActor, skill, 0, null);
                                        }
                                    }

                                    var result = Repository.Game.SkillSystem.IncreaseLevel(
                                        innerContext.Initiator,
                                        target as AttributedActor,
                                        skill,
                                        increase.Magnitude,
                                        innerContext.Condition,
                                        increase);

                                    if (result != SystemExecutionResult.DefaultFailure)
                                        executionResult = result;
                                }
                            }
                            return executionResult;
                        case StatisticKey.SkillLevelMaximum:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // Unlike the level case, only a Skill subject is passed here; an
                                // ActorSkill subject reaches the skill system as null.
                                var result = Repository.Game.SkillSystem.IncreaseMaximum(
                                    innerContext.Initiator,
                                    target as AttributedActor,
                                    increase.ResolvingInfo.Subject.Entity as Skill,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            }
                            return executionResult;
                        case StatisticKey.SkillLevelMinimum:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                var result = Repository.Game.SkillSystem.IncreaseMinimum(
                                    innerContext.Initiator,
                                    target as AttributedActor,
                                    increase.ResolvingInfo.Subject.Entity as Skill,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            }
                            return executionResult;
                        case StatisticKey.StressLevel:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // The stress level call takes no existence condition, unlike the
                                // maximum and minimum cases below.
                                var result = Repository.Game.StressSystem.ExpandStressLevel(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.Magnitude);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        case StatisticKey.StressMaximum:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                var result = Repository.Game.StressSystem.IncreaseStressMaximum(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        case StatisticKey.StressMinimum:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                var result = Repository.Game.StressSystem.IncreaseStressMinimum(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        case StatisticKey.StudyLevel:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // The subject is passed as a Clazz, so any other subject entity
                                // becomes null.
                                var result = Repository.Game.ExamSystem.StudySystem.IncreaseStudyLevel(
                                    innerContext.Initiator,
                                    target as Character,
                                    increase.ResolvingInfo.Subject.Entity as Clazz,
                                    increase.Magnitude,
                                    innerContext.Condition);

                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            };
                            return executionResult;
                        case StatisticKey.SkillTrainModifier:
                            // Train modifiers are kept on the initiator's own actor skills. If the
                            // initiator is not an attributed actor, nothing is changed, yet the
                            // case still returns Success.
                            AttributedActor attrActor = innerContext.Initiator as AttributedActor;

                            if (attrActor != null)
                            {
                                foreach (PersistEntity target in increase.Targets)
                                {
                                    // An ActorSkill target is used as it is. A Skill target is
                                    // looked up on the initiator, and targets of any other type
                                    // are ignored.
                                    ActorSkill actorSkill = target as ActorSkill;

                                    if (actorSkill == null)
                                    {
                                        if (target is Skill)
                                        {
                                            actorSkill = Repository.Game.SkillSystem.GetActorSkill(attrActor, target as Skill);

                                            if (actorSkill == null)
                                            {
                                                // A missing skill is added to the initiator at level
                                                // 0 and characters are informed of it. The lookup is
                                                // then repeated to get the new entry; if it is still
                                                // missing, the target is skipped.
                                                Repository.Game.SkillSystem.AddSkill(attrActor, attrActor, target as Skill, 0, null);
                                                if (attrActor is Character)
                                                    Repository.Game.InformationSystem.Inform(attrActor, attrActor as Character, target as Skill);
                                                
                                                actorSkill = Repository.Game.SkillSystem.GetActorSkill(attrActor, target as Skill);
                                            }
                                        }
                                    }

                                    if (actorSkill != null)
                                    {
                                        var entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
                                        // The modifier is changed by the magnitude scaled by 100,
                                        // so a magnitude of 2 changes it by 200.
                                        entityStatistic.ChangeValue(
                                            statisticKey,
                                            innerContext.Condition,
                                            increase.Magnitude * 100);
                                    }
                                }
                            }
                            return SystemExecutionResult.Success;
                        case StatisticKey.VitalityLevel:
                            foreach (PersistEntity target in increase.Targets)
                            {
                                // Vitality level is raised through the expand effect's logic;
                                // each raised target marks the case as successful.
                                var result = ExpandImpl.ExpandStatistic(target, statisticKey, increase.Magnitude);
                                if (result != SystemExecutionResult.DefaultFailure)
                                    executionResult = result;
                            }
                            // An empty target list, or one where no target could be raised, leaves
                            // the initial failure in place.
                            return executionResult;
                        default:
                            // Every other key is a plain statistic change on each target, with the
                            // same Fitness-to-VitalityMaximum rule as the attribute path above:
                            // magnitude times 2 is added to VitalityMaximum.
                            foreach (PersistEntity target in increase.Targets)
                            {
                                IncreaseStatistic(target, statisticKey, innerContext.Condition, increase.Magnitude);
                                if (statisticKey == StatisticKey.Fitness && target is AttributedActor)
                                    Repository.Game.StatisticSystem.GetEntityStatistic(target).ChangeValue(StatisticKey.VitalityMaximum, innerContext.Condition, increase.Magnitude * 2);                                
                            }
                            return SystemExecutionResult.Success;
                    }                    
                }
            }

            // Reached by the attribute path and by a subject without a terminal node; both report
            // Success.
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// The change is made on the statistic object that the statistic system keeps for the
        /// entity. The result of ChangeValue is not used, so this helper returns Success for every
        /// call that does not throw.
        /// </summary>
        private SystemExecutionResult IncreaseStatistic(PersistEntity target, StatisticKey key, ExistenceCondition condition, Int32 magnitude)
        {
            Repository.Game.StatisticSystem.GetEntityStatistic(target).ChangeValue(key, condition, magnitude);
            return SystemExecutionResult.Success;
        }

        private SystemExecutionResult IncreaseValue(PersistEntity entity, EffectEx effectEx, ExistenceCondition condition, StatisticKey key)
        {
            PersistEntity targetEntity = entity;
            // When the target was resolved as a presence item, chance of success and chance of
            // failure are redirected to the synchronizing entity for the initiator, without the
            // validity check below.
            if (effectEx.ResolvingInfo.Target is SelectionPresenceItemResolveInfo)
            {
                if (key == StatisticKey.ChanceOfSuccess || key == StatisticKey.ChanceOfFailure)
                {
                    targetEntity = StatisticKeyHelper.GetSynchronizingEntity(effectEx.Initiator, targetEntity);
                    return IncreaseStatistic(targetEntity, key, condition, effectEx.Magnitude);
                }
            }

            // Every other case, including Duration and presence targets with other keys, is
            // redirected only when the action entity passes the validity check for this initiator
            // and resolved target. Otherwise the entity passed in is changed itself.
            if (IsValidActionEntityBase(entity, effectEx.Initiator, effectEx.ResolvingInfo.Target))
            {
                targetEntity = StatisticKeyHelper.GetSynchronizingEntity(effectEx.Initiator, targetEntity);
            }
            return IncreaseStatistic(targetEntity, key, condition, effectEx.Magnitude);
        }
    }
}

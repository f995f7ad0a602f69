/*
 * Applies an expand effect: it raises or lowers, by the effect's magnitude, a value named by the
 * compiled effect's subject on its targets. Execute first handles subjects that are attributes,
 * mapping the attribute type to a statistic key. Otherwise it maps the subject's terminal node to
 * a statistic key. It then writes the statistic through ExpandStatistic, goes through ExpandValue
 * for action entities, or hands the change to the matching game system. With several targets, the
 * reported result is the last one that is not the shared DefaultFailure instance.
 */
using System;
using Telmero.Wrappers;
using Telmero.GameSystems;
using Storage;
using ContentModel;
using Telmero.Common;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Resolving;
using Telmero.CombatAndDuel;

namespace Telmero.Effects 
{
    [Serializable]
    public class ExpandImpl : EffectImpl
    {
        #region IEffectImpl Members

        /// <summary>
        /// Starts from DefaultFailure, so a call whose targets all fail, or whose target list is
        /// empty, returns failure. Results are compared by reference: only the shared
        /// DefaultFailure object counts as failure. Any other result, even one with
        /// SuccessExecution false, replaces result.
        /// </summary>
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            SystemExecutionResult result = SystemExecutionResult.DefaultFailure;

            // Throws InvalidCastException if the compiled context is not an ExpandEffectEx.
            ExpandEffectEx expandCompiledContext = (ExpandEffectEx)innerContext.CompiledContext;                                  

            // Both a target and a subject must be resolved, because every later branch reads the
            // subject and several read the target.
            if (expandCompiledContext.ResolvingInfo.Target == null || expandCompiledContext.ResolvingInfo.Subject == null)
                return SystemExecutionResult.DefaultFailure;

            // Attribute subjects take this path and return from it, never reaching the
            // terminal-node switch below.
            if ((expandCompiledContext.ResolvingInfo.Subject.Entity != null) && (expandCompiledContext.ResolvingInfo.Subject.Entity is ContentModel.Attribute))
            {
                AttributeType attibute = ((ContentModel.Attribute)expandCompiledContext.ResolvingInfo.Subject.Entity).Type;                
                // The attribute's type only picks the statistic key. The attribute entity itself
                // is not changed, only that statistic on each target.
                StatisticKey statKey = StatisticKeyHelper.GetAttributeStatisticKey(attibute);

                foreach (PersistEntity entity in expandCompiledContext.Targets)
                {
                    SystemExecutionResult subResult = ExpandStatistic(entity, statKey, expandCompiledContext.Magnitude);
                    if (subResult != SystemExecutionResult.DefaultFailure)
                    {
                        // Raising Fitness also adds twice the magnitude to VitalityMaximum; for
                        // example, VitalityMaximum 20 and magnitude 3 give 26, and a negative
                        // magnitude lowers it the same way. The full magnitude is used even when
                        // ExpandStatistic clamped the Fitness change.
                        if (statKey == StatisticKey.Fitness && entity is AttributedActor)
                            Repository.Game.StatisticSystem.GetEntityStatistic(entity).SetValue(StatisticKey.VitalityMaximum, ((AttributedActor)entity).VitalityMaximum + expandCompiledContext.Magnitude * 2);

                        result = subResult;
                    }
                }

                return result;
            }
            

            SystemExecutionResult targetResult;

            ISelectionTerminalNode terminalNode = expandCompiledContext.ResolvingInfo.Subject.TerminalNode;

            // Without an attribute entity, the subject must carry a terminal node naming the
            // statistic; otherwise there is nothing to expand.
            if (terminalNode == null)
                return SystemExecutionResult.DefaultFailure;

            StatisticKey terminalKey = TerminalNodeHelper.GetStatisticKey(terminalNode.TerminalType);

            switch(terminalKey)
            {
                #region Unknown
                // Terminal types that map to no statistic fail at once.
                case StatisticKey.Unknown:
                    return SystemExecutionResult.DefaultFailure;
                #endregion

                #region Duration

                case StatisticKey.Duration:
                case StatisticKey.ChanceOfDiscovery:
                case StatisticKey.ChanceOfFailure:
                case StatisticKey.ChanceOfSuccess:
                    // Action entities go through ExpandValue, which may move the change to another
                    // entity. Characters, familiars, monsters, items and locations have their own
                    // statistic changed. Any other target type is skipped and leaves result
                    // untouched.
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        targetResult = SystemExecutionResult.DefaultFailure;

                        if (target is ActionEntityBase)
                            targetResult = ExpandValue(expandCompiledContext, target, terminalKey);
                        else
                            if (target is Character || target is Familiar || target is Monster || target is ItemInstance || target is Location)
                                targetResult = ExpandStatistic(target, terminalKey, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion

                #region Durability
                case StatisticKey.Durability:
                    // Durability and charge changes are delegated once for the resolved target
                    // rather than for each entry of Targets, and the system's result is returned
                    // as is.
                    return Repository.Game.InventorySystem.ExpandDurability(expandCompiledContext.Initiator, expandCompiledContext.ResolvingInfo.Target, expandCompiledContext.Magnitude);
                #endregion

                #region DurabilityMaximum
                case StatisticKey.DurabilityMaximum:
                    return Repository.Game.InventorySystem.ExpandDurabilityMaximum(expandCompiledContext.Initiator, expandCompiledContext.ResolvingInfo.Target, expandCompiledContext.Magnitude);
                #endregion

                #region Charge
                case StatisticKey.Charge:
                    return Repository.Game.ChargeSystem.ExpandCharge(expandCompiledContext.Initiator, expandCompiledContext.ResolvingInfo.Target, expandCompiledContext.Magnitude);
                #endregion

                #region ChargeMaximum
                case StatisticKey.ChargeMaximum:
                    return Repository.Game.ChargeSystem.ExpandChargeMaximum(expandCompiledContext.Initiator, expandCompiledContext.ResolvingInfo.Target, expandCompiledContext.Magnitude);
                #endregion
                
                #region RelationshipLevel
                case StatisticKey.RelationshipLevel:
                    // Relationship changes need a target resolved as a pair: the first actor is
                    // Target.Entity and the second is SecondEntity. Any other target breaks out of
                    // the switch and ends in DefaultFailure.
                    if (expandCompiledContext.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                        return Repository.Game.RelationshipSystem.ExpandRelationshipLevel((Actor)expandCompiledContext.ResolvingInfo.Target.Entity, (Actor)((SelectionRelationItemResolveInfo)expandCompiledContext.ResolvingInfo.Target).SecondEntity, expandCompiledContext.Magnitude);

                    break;
                #endregion

                #region RelationshipMaximum
                case StatisticKey.RelationshipMaximum:
                    if (expandCompiledContext.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                        return Repository.Game.RelationshipSystem.ExpandRelationshipMaximum((Actor)expandCompiledContext.ResolvingInfo.Target.Entity, (Actor)((SelectionRelationItemResolveInfo)expandCompiledContext.ResolvingInfo.Target).SecondEntity, expandCompiledContext.Magnitude);

                    break;
                #endregion

                #region RelationshipMinimum
                case StatisticKey.RelationshipMinimum:
                    if (expandCompiledContext.ResolvingInfo.Target is SelectionRelationItemResolveInfo)
                        return Repository.Game.RelationshipSystem.ExpandRelationshipMinimum((Actor)expandCompiledContext.ResolvingInfo.Target.Entity, (Actor)((SelectionRelationItemResolveInfo)expandCompiledContext.ResolvingInfo.Target).SecondEntity, expandCompiledContext.Magnitude);

                    break;
                #endregion

                #region SkillLevel
                case StatisticKey.SkillLevel:
                    // The skill comes from the subject, either as a Skill itself or as an
                    // ActorSkill's Skill. If the subject is neither, the target is skipped and
                    // result is unchanged.
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        Skill skill = null;

                        if (expandCompiledContext.ResolvingInfo.Subject.Entity is Skill)
                            skill = expandCompiledContext.ResolvingInfo.Subject.Entity as Skill;
                        else
                            if (expandCompiledContext.ResolvingInfo.Subject.Entity is ActorSkill)
                                skill = ((ActorSkill)expandCompiledContext.ResolvingInfo.Subject.Entity).Skill;

                        if (skill != null)
                        {
                            // When the actor does not hold the skill yet, a character is informed
                            // of it and any other actor gets it added at level 0. This happens
                            // before ExpandLevel is asked to raise it.
                            if (Repository.Game.SkillSystem.GetActorSkill(target as AttributedActor, skill) == null)
                            {
                                if (target is Character)
                                    Repository.Game.InformationSystem.Inform(innerContext.Initiator, (target as Character), skill);
                                else
                                    Repository.Game.SkillSystem.AddSkill(innerContext.Initiator, target as AttributedActor, skill, 0, null);
                            }

                            // Targets are cast with as, so a target that is not an AttributedActor
                            // reaches the skill system as null.
                            targetResult = Repository.Game.SkillSystem.ExpandLevel(innerContext.Initiator, target as AttributedActor, skill, expandCompiledContext.Magnitude, expandCompiledContext);

                            if (targetResult != SystemExecutionResult.DefaultFailure)
                                result = targetResult;
                        }
                    }

                    return result;
                #endregion
                
                #region SkillLevelMaximum
                case StatisticKey.SkillLevelMaximum:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        Skill skill = null;

                        if (expandCompiledContext.ResolvingInfo.Subject.Entity is Skill)
                            skill = expandCompiledContext.ResolvingInfo.Subject.Entity as Skill;
                        else
                            if (expandCompiledContext.ResolvingInfo.Subject.Entity is ActorSkill)
                                skill = ((ActorSkill)expandCompiledContext.ResolvingInfo.Subject.Entity).Skill;

                        if (skill != null)
                        {
                            // Unlike SkillLevel and SkillStep, the maximum and minimum cases do
                            // not add a missing skill first.
                            targetResult = Repository.Game.SkillSystem.ExpandMaximum(innerContext.Initiator, target as AttributedActor, skill, expandCompiledContext.Magnitude);

                            if (targetResult != SystemExecutionResult.DefaultFailure)
                                result = targetResult;
                        }
                    }

                    return result;
                #endregion

                #region SkillLevelMinimum
                case StatisticKey.SkillLevelMinimum:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        Skill skill = null;

                        if (expandCompiledContext.ResolvingInfo.Subject.Entity is Skill)
                            skill = expandCompiledContext.ResolvingInfo.Subject.Entity as Skill;
                        else
                            if (expandCompiledContext.ResolvingInfo.Subject.Entity is ActorSkill)
                                skill = ((ActorSkill)expandCompiledContext.ResolvingInfo.Subject.Entity).Skill;

                        if (skill != null)
                        {
                            targetResult = Repository.Game.SkillSystem.ExpandMinimum(innerContext.Initiator, target as AttributedActor, skill, expandCompiledContext.Magnitude);

                            if (targetResult != SystemExecutionResult.DefaultFailure)
                                result = targetResult;
                        }
                    }

                    return result;
                #endregion

                #region SkillStep
                case StatisticKey.SkillStep:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        Skill skill = null;

                        if (expandCompiledContext.ResolvingInfo.Subject.Entity is Skill)
                            skill = expandCompiledContext.ResolvingInfo.Subject.Entity as Skill;
                        else
                            if (expandCompiledContext.ResolvingInfo.Subject.Entity is ActorSkill)
                                skill = ((ActorSkill)expandCompiledContext.ResolvingInfo.Subject.Entity).Skill;

                        if (skill != null)
                        {
                            if (Repository.Game.SkillSystem.GetActorSkill(target as AttributedActor, skill) == null)
                            {
                                if (target is Character)
                                    Repository.Game.InformationSystem.Inform(innerContext.Initiator, (target as Character), skill);
                                else
                                    Repository.Game.SkillSystem.AddSkill(innerContext.Initiator, target as AttributedActor, skill, 0, null);
                            }

                            // Passes the whole execution context here instead of just the
                            // initiator, unlike the other skill calls.
                            targetResult = Repository.Game.SkillSystem.ExpandStep(innerContext, target as AttributedActor, skill, expandCompiledContext.Magnitude, expandCompiledContext);

                            if (targetResult != SystemExecutionResult.DefaultFailure)
                                result = targetResult;
                        }
                    }

                    return result;
                #endregion
            
                #region StressLevel
                case StatisticKey.StressLevel:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        // Stress changes are meant for characters; any other target is passed as
                        // null, and the outcome is left to StressSystem.
                        targetResult = Repository.Game.StressSystem.ExpandStressLevel(innerContext.Initiator, target as Character, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion
                
                #region StressMaximum
                case StatisticKey.StressMaximum:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        targetResult = Repository.Game.StressSystem.ExpandStressMaximum(innerContext.Initiator, target as Character, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion

                #region StressMinimum
                case StatisticKey.StressMinimum:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        targetResult = Repository.Game.StressSystem.ExpandStressMinimum(innerContext.Initiator, target as Character, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion
            
                #region BondMaximum
                case StatisticKey.BondMaximum:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        // The bond maximum is changed for each character target through
                        // FamiliarSystem.
                        targetResult = Repository.Game.FamiliarSystem.ExpandBondSkillMaximum(innerContext.Initiator, target as Character, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion

                #region Range
                case StatisticKey.Range:
                    // Range ignores the targets and changes the current combat's range once.
                    // CombatStatus.None from the combat system means success; any other status is
                    // reported as DefaultFailure.
                    CombatStatus subResult = Repository.Game.CombatSystem.ExpandRange(expandCompiledContext.Magnitude);

                    if (subResult.Equals(CombatStatus.None))
                        return SystemExecutionResult.Success;

                    return SystemExecutionResult.DefaultFailure;
                #endregion

                #region StudyLevel
                case StatisticKey.StudyLevel:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        // The class whose study level changes is the subject entity cast to Clazz,
                        // or null if it is something else.
                        targetResult = Repository.Game.ExamSystem.StudySystem.ExpandStudyLevel(innerContext.Initiator, target as Character,
                            expandCompiledContext.ResolvingInfo.Subject.Entity as Clazz, expandCompiledContext.Magnitude, expandCompiledContext);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion

                #region ExtraCredit
                case StatisticKey.ExtraCredit:
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        targetResult = Repository.Game.ExamSystem.StudySystem.ExpandExtraCredit(innerContext.Initiator, target as Character, expandCompiledContext.ResolvingInfo.Subject.Entity as Clazz, expandCompiledContext.Magnitude);

                        if (targetResult != SystemExecutionResult.DefaultFailure)
                            result = targetResult;
                    }

                    return result;
                #endregion

                #region Default
                default:
                    // Every other statistic key is written directly with ExpandStatistic, with the
                    // same Fitness-to-VitalityMaximum rule as the attribute path.
                    foreach (PersistEntity target in expandCompiledContext.Targets)
                    {
                        targetResult = ExpandStatistic(target, terminalKey, expandCompiledContext.Magnitude);
                        if (targetResult != SystemExecutionResult.DefaultFailure)
                        {
                            if (terminalKey == StatisticKey.Fitness && target is AttributedActor)
                                Repository.Game.StatisticSystem.GetEntityStatistic(target).SetValue(StatisticKey.VitalityMaximum, ((AttributedActor)target).VitalityMaximum + expandCompiledContext.Magnitude * 2);

                            result = targetResult;
                        }
                    }
                    return result;
                #endregion
            }

            // Reached only from the relationship cases when the target is not a pair.
            return SystemExecutionResult.DefaultFailure;
        }

        #endregion

        /// <summary>
        /// Adds magnitude to the base value of one statistic and clamps the sum to that key's
        /// hard-level range. For example, base 8, magnitude 5 and maximum 10 give 10, while base 3,
        /// magnitude -5 and minimum 0 give 0. It is public and static, so it is usable outside an
        /// effect.
        /// </summary>
        public static SystemExecutionResult ExpandStatistic(PersistEntity target, StatisticKey key, int magnitude)
        {
            EntityStatistic characterStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(target);

            int currentHardLevel = characterStatistic.GetBaseValue(key);

            #region for TestWorld only

            // A negative base value is reset to 0 and stored before the range checks, so the reset
            // stays even if the call then fails.
            if (currentHardLevel < 0)
            {
                currentHardLevel = 00;
                characterStatistic.SetValue(key, currentHardLevel);
            }

            #endregion for TestWorld only


            int newHardLevel = currentHardLevel + magnitude;

            // The stored value is checked before the change. A value already outside the range
            // returns DefaultFailure and is left as it is, not pulled back into range.
            if (currentHardLevel > StatisticHardLevelsHelper.GetMaxHardLevel(key))
                return SystemExecutionResult.DefaultFailure;

            if (currentHardLevel < StatisticHardLevelsHelper.GetMinHardLevel(key))
                return SystemExecutionResult.DefaultFailure;


            // Clamps in both directions, so a negative magnitude lowers the value but never below
            // the minimum.
            if (newHardLevel > StatisticHardLevelsHelper.GetMaxHardLevel(key))
                newHardLevel = StatisticHardLevelsHelper.GetMaxHardLevel(key);
            else
                if (newHardLevel < StatisticHardLevelsHelper.GetMinHardLevel(key))
                    newHardLevel = StatisticHardLevelsHelper.GetMinHardLevel(key);

            characterStatistic.SetValue(key, newHardLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Chooses which entity receives a duration or chance change. With a presence target and a
        /// success or failure chance key, or when IsValidActionEntityBase accepts the entity, the
        /// change goes to the entity GetSynchronizingEntity returns for the initiator. Otherwise
        /// the action entity itself is changed.
        /// </summary>
        private SystemExecutionResult ExpandValue(EffectEx effectEx, PersistEntity entity, StatisticKey key)
        {
            PersistEntity calculatedEntity = entity;

            if (effectEx.ResolvingInfo.Target is SelectionPresenceItemResolveInfo && (key == StatisticKey.ChanceOfSuccess || key == StatisticKey.ChanceOfFailure))
                calculatedEntity = StatisticKeyHelper.GetSynchronizingEntity(effectEx.Initiator, calculatedEntity);
            else
                if (IsValidActionEntityBase(entity, effectEx.Initiator, effectEx.ResolvingInfo.Target))
                    calculatedEntity = StatisticKeyHelper.GetSynchronizingEntity(effectEx.Initiator, calculatedEntity);

            return ExpandStatistic(calculatedEntity, key, effectEx.Magnitude);

        }
    }
}

/*
 * Static helpers for student AI decisions. They wrap content actions, abilities and spells for an
 * initiator, and make weighted picks: first an AI table by magnitude, then an effect or goal
 * inside it. They filter and rank options against the day's schedule, the student's personality
 * preferences and effect matches, and run the chosen option through the action system. Each
 * GetAISource call creates and saves a new AIOptionSource in the root database. Option lists are
 * lists of PrerequisiteWrapperBase, matched to content by their ActionEntity.
 */
using System;
using System.Collections.Generic;
using Telmero.Scheduler;
using Telmero.Wrappers;
using Telmero.Storage;
using ContentModel;
using Telmero.Statistic;
using Telmero.DateAndTime;
using Telmero.Resolving;

namespace Telmero.AI
{
    using Ability = ContentModel.Ability;
    public class AIHelper
    {

        /// <summary>
        /// Picks the wrapper type from the runtime type of the option: Action gives ActionEx,
        /// Ability gives AbilityEx and Spell gives SpellEx. Any other ActionEntityBase subtype
        /// falls through every branch, so callers get null.
        /// </summary>
        public static PrerequisiteWrapperBase WrapAIOption(PersistEntity initiator, ActionEntityBase option)
        {
            PrerequisiteWrapperBase result = null;

            if (option is ContentModel.Action)
            {
                result = WrapperProvider.WrapActionBaseEntity<ActionEx>(initiator, option, false);
            }
            else if (option is Ability)
            {
                result = WrapperProvider.WrapActionBaseEntity<AbilityEx>(initiator, option, false);
            }
            else if (option is Spell)
            {
                result = WrapperProvider.WrapActionBaseEntity<SpellEx>(initiator, option, false);
            }

            return result;
        }


        /// <summary>
        /// A null effect gives a StandaloneAction source with a null SourceEffect. Any other effect
        /// gives an AIEffect source that points at it.
        /// </summary>
        public static AIOptionSource GetAISource(ContentModel.Effect sourceEffect)
        {
            AIOptionSource source = Repository.Game.RootDB.CreateAndSaveObject<AIOptionSource>();
            source.SourceType = sourceEffect == null ? AISourceType.StandaloneAction : AISourceType.AIEffect;
            source.SourceEffect = sourceEffect;

            return source;
        }

        /// <summary>
        /// Makes a roulette-style pick inside the given table using percentageValue as the roll.
        /// Vendetta tables walk effects and then goals, goal tables use the student's current goal
        /// step, and any other table is cast to AITableEx and walks its effects. Callers must pass
        /// the state bag that owns the weights.
        /// </summary>
        public static AIOptionSource GetAISource(IAITableEx aiTable, AIStateBag stateBag, int percentageValue)
        {
            AIOptionSource source = Repository.Game.RootDB.CreateAndSaveObject<AIOptionSource>();

            if (aiTable is VendettaAITableEx)
            {
                VendettaAITableEx vendettaAI = (VendettaAITableEx)aiTable;

                // delta counts down by each item's weight. For example, effect weights 30 and 50
                // with a roll of 60 go 60 → 30 → -20, so the second effect is picked.
                int delta = percentageValue;

                AIEffect aiEffect = null;
                foreach (var item in vendettaAI.Effects)
                {
                    delta -= stateBag.GetEffectValue(item);

                    if (delta <= 0)
                    {
                        aiEffect = item;
                        break;
                    }
                }

                VendettaAIGoal goal = null;
                // Goals are only tried when the effects did not use up the roll. If an effect
                // already matched with delta exactly 0, a goal may also be found, but the effect
                // still wins below.
                if (delta >= 0)
                {
                    foreach (var item in vendettaAI.Goals)
                    {
                        delta -= stateBag.GetGoalValue(item);

                        if (delta <= 0)
                        {
                            goal = item;
                            break;
                        }
                    }
                }

                // The roll went past the sum of all weights. The last goal is preferred, and the
                // last effect is used only when there are no goals.
                if (aiEffect == null && goal == null)
                {
                    if (vendettaAI.Goals.Count > 0)
                    {
                        goal = vendettaAI.Goals[vendettaAI.Goals.Count - 1];
                    }
                    else if (((AITable)(VendettaAITable)aiTable).Effects.Count > 0)
                    {
                        aiEffect = vendettaAI.Effects[vendettaAI.Effects.Count - 1];
                    }
                }

                if (aiEffect != null)
                {
                    source.SourceType = AISourceType.AIEffect;
                    source.AIEffect = aiEffect;
                }
                else if (goal != null)
                {
                    source.SourceType = AISourceType.AIGoal;
                    source.AIGoal = goal;
                }
                else
                {
                    source.SourceType = AISourceType.StandaloneAction;
                }
            }
            else if (aiTable is GoalAITableEx)
            {
                GoalAITableEx goalAI = (GoalAITableEx)aiTable;
                if (goalAI.Goals.Count > 0)
                {
                    source.SourceType = AISourceType.AIGoal;
                    // The goal is chosen by the student's GoalStep, not by the roll, so
                    // percentageValue is ignored for goal tables.
                    source.AIGoal = goalAI.Goals[stateBag.Student.GoalStep]; 
                }
                else
                {
                    source.SourceType = AISourceType.StandaloneAction;
                }
            }
            else
            {
                AITableEx normalAI = (AITableEx)aiTable;

                int delta = percentageValue;

                AIEffect aiEffect = null;
                foreach (var item in normalAI.Effects)
                {
                    delta -= stateBag.GetEffectValue(item);

                    if (delta <= 0)
                    {
                        aiEffect = item;
                        break;
                    }
                }

                // A roll larger than the total effect weight falls back to the last effect. Only
                // an empty effect list gives a standalone action.
                if (aiEffect == null && normalAI.Effects.Count > 0)
                {
                    aiEffect = normalAI.Effects[normalAI.Effects.Count - 1];
                }

                if (aiEffect != null)
                {
                    source.SourceType = AISourceType.AIEffect;
                    source.AIEffect = aiEffect;
                }
                else
                {
                    source.SourceType = AISourceType.StandaloneAction;
                }
            }

            return source;
        }

        /// <summary>
        /// Returns a new list and leaves the input untouched. It keeps, in their original order,
        /// the options whose ActionEntity is not among the day's set-up actions.
        /// </summary>
        public static List<PrerequisiteWrapperBase> ExcludeInstalledActions(List<PrerequisiteWrapperBase> actions,
                                                                                            ActionScheduleDay scheduleDay)
        {
            List<PrerequisiteWrapperBase> aiActions = new List<PrerequisiteWrapperBase>();
            foreach (var item in actions)
            {
                if (!IsSet(item.ActionEntity, scheduleDay))
                {
                    aiActions.Add(item);
                }
            }

            return aiActions;
        }

        static bool IsSet(ActionEntityBase entity, ActionScheduleDay day)
        {
            // The day's set-up list is fetched again for each option tested. Matching compares
            // entities with ==.
            List<ActionEntityBase> setActions = day.GetSetUpActions();

            for (int i = 0; i < setActions.Count; i++)
            {
                if (setActions[i] == entity)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the action's direct effects first, then each roll's effects, and returns true
        /// on the first match with the given effect.
        /// </summary>
        public static bool CheckSourceEffect(ActionEntityBase action, ContentModel.Effect effect)
        {
            foreach (var item in action.Effects)
            {
                if (IsSimiliarEffects(item, effect))
                {
                    return true;
                }
            }

            foreach (var roll in action.Rolls)
            {
                foreach (var item in roll.Effects)
                {
                    if (IsSimiliarEffects(item, effect))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        static bool IsSimiliarEffects(ContentModel.Effect actionEffect, ContentModel.Effect aiEffect)
        {
            // The AI-side effect is passed as the first argument and the action's effect as the
            // second, so the argument order is reversed from this method's parameters.
            return AIEffectMatchHelper.IsMatch(aiEffect, actionEffect);
        }

        /// <summary>
        /// Checks every direct and roll effect of the wrapped action against the initiator's Guid,
        /// passing null as the character, and returns true on the first match.
        /// </summary>
        public static bool IsMatchHostileAction(PrerequisiteWrapperBase action, ContentModel.Character initiator)
        {
            ActionEntityBase actionData = action.ActionEntity;
            Guid initiatorGuid = initiator.Guid;

            for (int j = 0; j < actionData.Effects.Count; j++)
            {
                if (AIEffectMatchHelper.IsMatch(actionData.Effects[j], initiatorGuid, null))
                {
                    return true;
                }
            }

            for (int j = 0; j < actionData.Rolls.Count; j++)
            {
                for (int k = 0; k < actionData.Rolls[j].Effects.Count; k++)
                {
                    if (AIEffectMatchHelper.IsMatch(actionData.Rolls[j].Effects[k], initiatorGuid, null))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks one of the four AI tables by subtracting each magnitude in a fixed order:
        /// interests, studies, personal. For example, magnitudes 20, 30 and 25 with a roll of 45 go
        /// 45 → 25 → -5 and return StudiesAI. A roll of 90 ends at 15, so GoalAI is returned as the
        /// remainder.
        /// </summary>
        public static IAITableEx GetAITable(AIStateBag stateBag, int percentageValue)
        {
            int delta = percentageValue;

            delta -= stateBag.InterestsAI.Magnitude;
            if (delta <= 0)
            {
                return stateBag.InterestsAI;
            }
            delta -= stateBag.StudiesAI.Magnitude;
            if (delta <= 0)
            {
                return stateBag.StudiesAI;
            }
            delta -= stateBag.PersonalAI.Magnitude;
            if (delta <= 0)
            {
                return stateBag.PersonalAI;
            }

            return stateBag.GoalAI;
        }

        /// <summary>
        /// Linear search by entity. Returns the first wrapper whose ActionEntity equals option, or
        /// null when none does.
        /// </summary>
        public static PrerequisiteWrapperBase GetAIOptionUsingAction(List<PrerequisiteWrapperBase> actions, ActionEntityBase option)
        {
            foreach (var item in actions)
            {
                if (item.ActionEntity == option)
                {
                    return item;
                }
            }
            return null;
        }


        /// <summary>
        /// Adds onto each option's existing PreferenceValue instead of resetting it, so calling
        /// this twice on the same options doubles the scores. It sums the preference of every
        /// direct effect and every roll effect, then sorts the same list in place in ascending
        /// order and returns it.
        /// </summary>
        public static List<PreferenceOption> CalculatePreference(List<PreferenceOption> preferenceOptions, Student student)
        {
            IList<PersonalityPreference> preferenceList = student.Personality.Preferences;
            foreach (var option in preferenceOptions)
            {
                foreach (var item in option.Option.ActionEntity.Effects)
                {
                    option.PreferenceValue += CalculateEffectPreference(item, preferenceList);
                }
                foreach (var roll in option.Option.ActionEntity.Rolls)
                {
                    foreach (var item in roll.Effects)
                    {
                        option.PreferenceValue += CalculateEffectPreference(item, preferenceList);
                    }
                }
            }

            preferenceOptions.Sort(new PreferenceValueComparer());

            return preferenceOptions;
        }

        /// <summary>
        /// Sums the values of every preference whose effect matches. For example, matches with
        /// values 3 and -1 give 2, and no matches give 0.
        /// </summary>
        public static int CalculateEffectPreference(ContentModel.Effect effect, IList<PersonalityPreference> preferences)
        {
            int result = 0;
            foreach (var item in preferences)
            {
                if (AIEffectMatchHelper.IsPreferenceMatch(effect, item.Effect))
                {
                    result += item.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the option at index 0 of the list as ordered by the caller, or null for an empty
        /// list.
        /// </summary>
        public static PrerequisiteWrapperBase GetValidOption(List<PreferenceOption> options)
        {
            if (options.Count > 0)
            {
                return options[0].Option;
            }

            return null;
        }

        /// <summary>
        /// The initiator is cast to Student, so any other character throws InvalidCastException
        /// here. When no available option raises the skill, nothing runs. Otherwise one matching
        /// option is chosen at random and executed.
        /// </summary>
        public static void ExecuteExpandSkill(ContentModel.Character initiator, Skill skill)
        {
            List<PrerequisiteWrapperBase> possibleActions = GetExpandSkillActions(initiator, Repository.Game.AISystem.GetAvailableAIOptions((Student)initiator), skill);

            if (possibleActions.Count > 0)
            {
                ExecuteAction(initiator, RootDB.GetRandomObject(possibleActions) as PrerequisiteWrapperBase);
            }
        }

        static List<PrerequisiteWrapperBase> GetExpandSkillActions(ContentModel.Character initiator, List<PrerequisiteWrapperBase> actions, Skill skill)
        {
            List<PrerequisiteWrapperBase> possibleActions = new List<PrerequisiteWrapperBase>();

            foreach (var item in actions)
            {
                if (IsExpandSkillAction(initiator, item.ActionEntity, skill))
                {
                    possibleActions.Add(item);
                }
            }

            return possibleActions;
        }

        /// <summary>
        /// Returns true when any direct effect or roll effect of the action raises the given skill
        /// for this initiator.
        /// </summary>
        static bool IsExpandSkillAction(ContentModel.Character initiator, ActionEntityBase action, Skill skill)
        {
            foreach (var item in action.Effects)
            {
                if (IsExpandSkillEffect(initiator, item, skill))
                {
                    return true;
                }
            }

            foreach (var roll in action.Rolls)
            {
                foreach (var item in roll.Effects)
                {
                    if (IsExpandSkillEffect(initiator, item, skill))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        static bool IsExpandSkillEffect(ContentModel.Character initiator, ContentModel.Effect actionEffect, Skill skill)
        {
            // All three conditions must hold: the effect targets a skill under the fixed selection
            // prefix, it matches the initiator by Guid and character, and its magnitude is
            // strictly positive, so zero or negative changes are excluded.
            if (IsEffectSubjectContainsSkill(actionEffect, skill)
                && AIEffectMatchHelper.IsMatch(actionEffect, initiator.Guid, initiator)
                && actionEffect.Magnitude > 0)  // we try to get action which resolve a positive effect
            {
                return true;
            }

            return false;
        }

        static bool IsEffectSubjectContainsSkill(ContentModel.Effect effect, Skill skill)
        {
            // selection is about skill
            if (effect.EffectType != EffectType.AttributedActorSkill)
            {
                return false;
            }

            // The subject's selection path must begin with this fixed prefix. Only then is it
            // searched for the skill's Guid text.
            string skills = "880001/880002/880033";
            string path = effect.Subject.SelectionPath;
            if (!path.StartsWith(skills))
            {
                return false;
            }

            // target skill is a part of the selction path
            if (path.Contains(skill.Guid.ToString()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Spells and abilities are not executed directly. They are wrapped in the special
        /// cast-spell or use-ability action, with UseEntityWrapper pointing at the original
        /// wrapper. Plain actions are executed as given. In every branch the duration comes from
        /// the original wrapper's RealActionEntity and starts at the current game time.
        /// </summary>
        public static void ExecuteAction(ContentModel.Character initiator, PrerequisiteWrapperBase wrapperBase)
        {
            ExecutionContext context;

            // SpellEx is tested before AbilityEx, so a wrapper that matched both would be treated
            // as a spell.
            if (wrapperBase is SpellEx)
            {
                ActionEx casting =
                    WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(
                        initiator,
                        Repository.Game.ActionSystem.SpecialCastSpell);
                ((SpecialActionUseAbilitySpellEx)casting).UseEntityWrapper = wrapperBase;

                context =
                    ExecutionContext.Create(initiator,
                                            casting,
                                            DurationCondition.Create(
                                                wrapperBase.RealActionEntity.Duration,
                                                Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime));
            }
            else if (wrapperBase is AbilityEx)
            {

                ActionEx casting =
                         WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(initiator,
                                                                      Repository.Game.ActionSystem.SpecialUseAbility);
                ((SpecialActionUseAbilitySpellEx)casting).UseEntityWrapper = wrapperBase;

                context =
                    ExecutionContext.Create(initiator,
                                            casting,
                                            DurationCondition.Create(
                                                wrapperBase.RealActionEntity.Duration,
                                                Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime));
            }
            else
            {
                context =
                    ExecutionContext.Create(initiator,
                                            wrapperBase,
                                            DurationCondition.Create(
                                                wrapperBase.RealActionEntity.Duration,
                                                Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime));

            }

            Repository.Game.ActionSystem.Execute(context);
        }
    }
}

/*
 * Builds the AI-controlled combatant's list of actions for one combat round. SetAction gets the
 * options from the derived class (GetAIOptions plus AddSpecialActions) and keeps those the actor
 * can use and afford. It then sorts them into attack, self-healing, pheme-adding and range-closing
 * groups, and picks from them in a fixed priority until the round's points are spent or nothing
 * fits; if it schedules nothing, it schedules a rest action. _selectedSpell and _behavior survive
 * between calls: a chosen spell whose phemes are not yet in the palette is remembered, and
 * pheme-adding actions are taken until it can be cast. Derived classes supply the options, the
 * final pick, the remaining points and any special actions.
 */
using System.Collections.Generic;

using Telmero.CombatAndDuel;
using Telmero.GameSystems;
using Telmero.Resolving.Selectors;
using Telmero.Storage;
using Telmero.Wrappers;

using ContentModel;
using System;

namespace Telmero.AI
{
    /// <summary>
    /// Представляет класс, предоставляющий реализацию метода <see cref="SetAction"/> для базового проведения боя.
    /// </summary>
    [Serializable]
    public abstract class AICombat
    {
        /// <summary>
        /// Представляет выбранное заклинание AI.
        /// </summary>
        protected ActionEx _selectedSpell;

        /// <summary>
        /// Представляет тактику AI.
        /// </summary>
        protected AICombatBehavior _behavior;

        /// <summary>
        /// Участник боя, управляемый AI.
        /// </summary>
        protected CombatantAI _combatant;

        /// <summary>
        /// Противник <see cref="_combatant"/>.
        /// </summary>
        protected Combatant _opponent;

        /// <summary>
        /// Возвращает противника, <see cref="_combatant"/>.
        /// </summary>
        public Combatant Opponent
        {
            get { return _opponent; }
        }

        /// <summary>
        /// Возвращает выбранное заклинание AI.
        /// </summary>
        public ActionEx SelectedSpell
        {
            get { return _selectedSpell; }
        }

        /// <summary>
        /// Создает экземпляр.
        /// </summary>
        /// <param name="combatant">Участник боя, управляемый AI.</param>
        protected AICombat(CombatantAI combatant)
        {
            _combatant = combatant;
            // The opponent is read once here, so _opponent keeps the reference that
            // combatant.Opponent returned at construction.
            _opponent = combatant.Opponent;
        }

        #region AIOptions

        /// <summary>
        /// При перегрузке в производном классе, возвращает список действий для выбора в бою.
        /// </summary>
        /// <returns>Список действий для выбора в бою.</returns>
        protected abstract List<PersistEntity> GetAIOptions();

        #endregion

        #region AIAction

        /// <summary>
        /// При перегрузке в производном классе, возвращает выбранное действие AI в бою.
        /// </summary>
        /// <returns>Стандартная обертка AI.</returns>
        protected abstract ActionEx GetAIAction(List<PrerequisiteWrapperBase> actions);

        #endregion

        #region RemainedPoint

        /// <summary>
        /// При перегрузке в производном классе, возвращает оставшиеся очки за участия в раунде для заполнения.
        /// </summary>
        /// <param name="round">Текущий раунд.</param>
        /// <returns>Оставшиеся очки.</returns>
        protected abstract decimal GetRemainedPoint(CombatRound round);

        #endregion

        #region SpecialActions

        /// <summary>
        /// При перегрузке в производном классе, добавляет элементы для вызова, для этого типа боя.
        /// </summary>
        /// <param name="actions">Список элементов для вызова.</param>
        protected abstract void AddSpecialActions(List<PersistEntity> actions);

        #endregion
        
        /// <summary>
        /// Заполняет <see cref="CombatRound.Actions"/> переданного элемента для последующего проведения боя.
        /// </summary>
        /// <param name="round">Текущий раунд боя.</param>
        public void SetAction(CombatRound round)
        {
            // The options are rebuilt on every call from the derived class's list, filtered
            // against this round's points and already scheduled actions; when none remain, a rest
            // action is scheduled and behaviour selection is skipped entirely.
            List<PrerequisiteWrapperBase> availableOptions = GetAvailableAIOptions(round);
            if (availableOptions.Count == 0)
            {
                SpecialActionRestEx restAction = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(_combatant.Actor,
                    Repository.Game.ActionSystem.SpecialRest, true);
                SetCombatSchedulerItem(round, new CombatSchedulerItem(restAction));
                return;
            }

            // Behaviour is rerolled only when no spell is pending, so the tactic stays fixed
            // across rounds while the AI is still gathering phemes for a remembered spell.
            if (_selectedSpell == null)
                _behavior = GetCombatBehavior();

            // Aggressive behaviour takes options whose effects harm the opponent; defensive
            // behaviour takes the non-aggressive options whose first effect is absent or targets a
            // combat participant or a familiar.
            List<PrerequisiteWrapperBase> attackActions =
                _behavior == AICombatBehavior.Aggressive
                    ? GetAggressiveBehaviorActions(availableOptions)
                    : GetDefensiveBehaviorActions(availableOptions);
            List<PrerequisiteWrapperBase> increaseSelfVitalityActions = GetIncreaseSelfVitalityActions(availableOptions);
            List<PrerequisiteWrapperBase> addPhemeActions = GetAddPhemeActions(availableOptions);
            // A pending spell that lacks phemes and has no pheme-adding option to complete it is
            // dropped, so the loop below does not try to feed it.
            if (addPhemeActions.Count == 0 && !CombatAIHelper.EnoughPhemesInPallete(_combatant, _selectedSpell))
                _selectedSpell = null;
            List<PrerequisiteWrapperBase> decreaseRangeActions = GetDecreaseRangeActions(availableOptions);

            ActionEx action;
            // The loop runs at least once and repeats only while the derived GetRemainedPoint
            // still reports points and the last pass found an action; a pass that finds nothing
            // ends it.
            do
            {
                // Reset on each pass so an action from the previous pass cannot keep the loop
                // going or be scheduled twice.
                action = null;

                // Priority order within one pass: the pending spell (feed it or cast it), then the
                // mandatory duel action, then self-healing when vitality is low, then the attack
                // group, then closing the range when not in melee.
                if (_selectedSpell != null)
                {
                    // The second argument of every GetAIAction call here is addPhemeActions.Count
                    // > 0, so when no pheme-adding option exists, SpellEx options are removed from
                    // the group before the derived pick.
                    if (!CombatAIHelper.EnoughPhemesInPallete(_combatant, _selectedSpell))
                        action = GetAIAction(addPhemeActions, addPhemeActions.Count > 0);
                    else
                    {
                        // The spell is ready: it is cast, the pending slot is cleared and
                        // behaviour is rerolled. The attack group is rebuilt from
                        // availableOptions, which no longer holds options already picked in this
                        // call.
                        action = _selectedSpell;
                        _selectedSpell = null;
                        _behavior = GetCombatBehavior();

                        attackActions =
                            _behavior == AICombatBehavior.Aggressive
                                ? GetAggressiveBehaviorActions(availableOptions)
                                : GetDefensiveBehaviorActions(availableOptions);
                    }
                }

                // Mandatory actions are asked for only in a duel; the base GetMandatoryAction
                // returns null, so without an override the selection falls through to the later
                // groups.
                if (action == null && _combatant.CombatDescription.Duel != null)
                    action = GetMandatoryAction(availableOptions);

                if (action == null && (_combatant.IsLowVitality))
                    action = GetAIAction(increaseSelfVitalityActions, addPhemeActions.Count > 0);

                if (action == null)
                    action = GetAIAction(attackActions, addPhemeActions.Count > 0);

                // Range-closing options are tried only while the current combat's range is
                // something other than melee.
                if (action == null && Repository.Game.CombatSystem.CurrentCombat.Range != Range.Melee)
                    action = GetAIAction(decreaseRangeActions, addPhemeActions.Count > 0);

                // Choosing a use-ability action that wraps a SpellEx marks that spell as pending,
                // whichever group it came from.
                if (action is SpecialActionUseAbilitySpellEx &&
                    ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper is SpellEx)
                    _selectedSpell = action;

                // A freshly chosen spell that cannot be cast yet is swapped for a pheme-adding
                // action while staying pending; if no such action is picked, action becomes null,
                // the loop ends and the spell is carried into the next call.
                if (_selectedSpell == action && !CombatAIHelper.EnoughPhemesInPallete(_combatant, _selectedSpell))
                    action = GetAIAction(addPhemeActions, addPhemeActions.Count > 0);

                if (action != null)
                {
                    // The round receives a cloned and resolved copy, while the original option is
                    // removed by reference from the working lists so that later passes cannot pick
                    // it again.
                    SetCombatSchedulerItem(round, new CombatSchedulerItem(ActionHelper.CloneAndResolveAction(action)));
                    RemoveActionFromCollection(action, availableOptions);
                    RemoveActionFromCollection(action, addPhemeActions);
                    RemoveActionFromCollection(action, increaseSelfVitalityActions);
                    RemoveActionFromCollection(action, attackActions);
                }
            } while (GetRemainedPoint(round) > 0 && action != null);

            // Covers the case where the loop scheduled nothing, for example when every group was
            // empty; it checks round.Actions itself rather than the last action.
            if (round.Actions.Count == 0)
            {
                SpecialActionRestEx restAction = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(_combatant.Actor,
                    Repository.Game.ActionSystem.SpecialRest, true);
                SetCombatSchedulerItem(round, new CombatSchedulerItem(restAction));
            }
        }

        #region SetSchedulerItem

        /// <summary>
        /// При перегрузке в производном классе, устанавливает элемент списка дейстий запланированных в раунде.
        /// </summary>
        /// <param name="round">Текущий раунд.</param>
        /// <param name="item">Элемент для добавления.</param>
        protected virtual void SetCombatSchedulerItem(CombatRound round, CombatSchedulerItem item)
        {
            // The default simply forwards to the round; overrides can change how an item is
            // placed.
            round.SetSchedulerItem(item);
        }

        #endregion

        #region MandatoryAction

        /// <summary>
        /// При перегрузке в производном классе, выбирает обязательное действие из списка доступных.
        /// </summary>
        /// <param name="actions">Список доступных действий.</param>
        /// <returns>Выбранное действие.</returns>
        protected virtual ActionEx GetMandatoryAction(List<PrerequisiteWrapperBase> actions)
        {
            // Returns null so that, unless overridden, duels use the same priority chain as other
            // combats.
            return null;
        }

        #endregion

        /// <summary>
        /// Разрешает один из элементов AI для выбора.
        /// </summary>
        /// <param name="wrapOption">Элемент для разрешения.</param>
        /// <returns>Разрешенный элемент.</returns>
        protected PrerequisiteWrapperBase ResolveAIOption(PrerequisiteWrapperBase wrapOption)
        {
            if (wrapOption == null)
                return null;

            // The AI choice selector is registered through ChoiceSelectorFactory before Resolve,
            // so choices made during resolution go through CombatAIChoiceOfSelector.
            ChoiceSelectorFactory.SetSchedulerChoiceOfSelector(new CombatAIChoiceOfSelector());
            wrapOption.Resolve();

            return wrapOption;
        }

        #region PrivateMethods

        /// <summary>
        /// Works on a copy so that filtering out spells never changes the caller's group; when
        /// canCastSpell is false, every SpellEx is removed before the abstract overload makes the
        /// final pick.
        /// </summary>
        private ActionEx GetAIAction(List<PrerequisiteWrapperBase> actions, bool canCastSpell)
        {
            List<PrerequisiteWrapperBase> availableOptions = new List<PrerequisiteWrapperBase>(actions);

            if (!canCastSpell)
            {
                foreach (PrerequisiteWrapperBase actionEx in actions)
                {
                    if (actionEx is SpellEx)
                        availableOptions.Remove(actionEx);
                }
            }

            return GetAIAction(availableOptions);
        }

        /// <summary>
        /// Collects options that add a pheme to the combatant itself; used to feed a pending spell
        /// and to decide whether spells may be chosen at all.
        /// </summary>
        private List<PrerequisiteWrapperBase> GetAddPhemeActions(List<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> actionsWithEffect = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (IsAddPhemeAction(action))
                    actionsWithEffect.Add(action);
            }

            return actionsWithEffect;
        }

        /// <summary>
        /// Checks the action's direct effects first and then the effects of each of its rolls,
        /// returning on the first match.
        /// </summary>
        private bool IsAddPhemeAction(PrerequisiteWrapperBase action)
        {
            foreach (Effect actionEffect in action.ActionEntity.Effects)
            {
                if (IsAddPhemeEffect(actionEffect))
                    return true;
            }

            foreach (RollEffectRelation actionRoll in action.ActionEntity.Rolls)
            {
                foreach (Effect actionEffect in actionRoll.Effects)
                {
                    if (IsAddPhemeEffect(actionEffect))
                        return true;
                }
            }

            return false;
        }

        private bool IsAddPhemeEffect(Effect actionEffect)
        {
            // All three must hold: the effect matches the AI system's add-pheme template, targets
            // the combatant's own actor, and has a positive magnitude.
            return AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.AddPhemeEffect, actionEffect) &&
                   CombatAIHelper.IsMatch(actionEffect, _combatant.Actor.Guid, _combatant.Actor) &&
                   actionEffect.Magnitude > 0;
        }

        private List<PrerequisiteWrapperBase> GetDecreaseRangeActions(List<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> actionsWithEffect = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (IsDecreaseRangeAction(action))
                    actionsWithEffect.Add(action);
            }

            return actionsWithEffect;
        }

        private bool IsDecreaseRangeAction(PrerequisiteWrapperBase action)
        {
            foreach (Effect actionEffect in action.ActionEntity.Effects)
            {
                if (IsDecreaseRangeEffect(actionEffect))
                    return true;
            }

            foreach (RollEffectRelation actionRoll in action.ActionEntity.Rolls)
            {
                foreach (Effect actionEffect in actionRoll.Effects)
                {
                    if (IsDecreaseRangeEffect(actionEffect))
                        return true;
                }
            }

            return false;
        }

        private bool IsDecreaseRangeEffect(Effect actionEffect)
        {
            // Either range template is enough; unlike the other matchers, no target or magnitude
            // check is made.
            return AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.DecreaseRangeByExpandEffect, actionEffect) ||
                   AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.DecreaseRangeByIncreaseEffect, actionEffect);
        }

        private void RemoveActionFromCollection(ActionEx actionEx, List<PrerequisiteWrapperBase> actions)
        {
            // For a use-ability-or-spell action, the removal uses its UseEntityWrapper instead of
            // the outer action, because that inner wrapper is the object the option lists are
            // compared against.
            if (actionEx is SpecialActionUseAbilitySpellEx)
                actions.Remove(((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper);
            else
                actions.Remove(actionEx);
        }

        private AICombatBehavior GetCombatBehavior()
        {
            // A FirstBlood exit always makes the AI aggressive. Otherwise it is aggressive unless
            // ChanceMoreRealized reports a roll above AggresiveChance, so a higher chance makes
            // aggression more likely.
            if (_combatant.CombatDescription.Exit == CombatExitType.FirstBlood)
                return AICombatBehavior.Aggressive;

            return !ChanceGenerator.ChanceMoreRealized(_combatant.AggresiveChance) ? AICombatBehavior.Aggressive : AICombatBehavior.Defensive;
        }

        /// <summary>
        /// Collects the healing options that SetAction tries when the combatant reports low
        /// vitality.
        /// </summary>
        private List<PrerequisiteWrapperBase> GetIncreaseSelfVitalityActions(List<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> actionsWithEffect = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (IsIncreaseSelfVitalityAction(action))
                    actionsWithEffect.Add(action);
            }

            return actionsWithEffect;
        }

        private bool IsIncreaseSelfVitalityAction(PrerequisiteWrapperBase action)
        {
            foreach (Effect actionEffect in action.ActionEntity.Effects)
            {
                if (IsIncreaseSelfVitalityEffect(actionEffect))
                    return true;
            }

            foreach (RollEffectRelation actionRoll in action.ActionEntity.Rolls)
            {
                foreach (Effect actionEffect in actionRoll.Effects)
                {
                    if (IsIncreaseSelfVitalityEffect(actionEffect))
                        return true;
                }
            }

            return false;
        }

        private bool IsIncreaseSelfVitalityEffect(Effect actionEffect)
        {
            // Matches an increase-vitality or expand-vitality effect that targets the combatant
            // itself with a positive magnitude; the same templates with a negative magnitude on
            // the opponent count as aggressive in IsAggressiveEffect.
            return (AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.IncreaseVitalityEffect, actionEffect) &&
                    CombatAIHelper.IsMatch(actionEffect, _combatant.Actor.Guid, _combatant.Actor) && actionEffect.Magnitude > 0)
                   ||
                   (AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.ExpandVitalityEffect, actionEffect) &&
                    CombatAIHelper.IsMatch(actionEffect, _combatant.Actor.Guid, _combatant.Actor) && actionEffect.Magnitude > 0);
        }

        private List<PrerequisiteWrapperBase> GetAggressiveBehaviorActions(IEnumerable<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> actionsWithEffect = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (IsAggressiveAction(action))
                    actionsWithEffect.Add(action);
            }

            return actionsWithEffect;
        }

        private bool IsAggressiveAction(PrerequisiteWrapperBase action)
        {
            // An option with no first effect is never aggressive, and through IsDefensiveAction it
            // always qualifies as defensive.
            Effect firstActionEffect = action.FirstEffect;
            if (firstActionEffect == null)
                return false;

            // A hostile-type entity whose first effect targets the opponent counts as aggressive
            // without any of its effects being examined.
            if (action.ActionEntity.IsHostileType() &&
                CombatAIHelper.IsMatch(action.FirstEffect, Opponent.Actor.Guid, _combatant.Actor))
                return true;

            foreach (Effect actionEffect in action.ActionEntity.Effects)
            {
                if (IsAggressiveEffect(actionEffect))
                    return true;
            }

            foreach (RollEffectRelation actionRoll in action.ActionEntity.Rolls)
            {
                foreach (Effect actionEffect in actionRoll.Effects)
                {
                    if (IsAggressiveEffect(actionEffect))
                        return true;
                }
            }

            return false;
        }

        private bool IsAggressiveEffect(Effect actionEffect)
        {
            // Damage to the opponent counts as aggressive, and so does a negative
            // increase-vitality or expand-vitality effect on the opponent; for example, magnitude
            // -3 on the opponent matches, while +3 on the opponent does not.
            if (actionEffect.EffectType == EffectType.Damage &&
                AIEffectMatchHelper.IsMatch(actionEffect, Opponent.Actor.Guid, _combatant.Actor))
                return true;

            if (AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.IncreaseVitalityEffect, actionEffect) &&
                    AIEffectMatchHelper.IsMatch(actionEffect, Opponent.Actor.Guid, _combatant.Actor) && actionEffect.Magnitude < 0)
                return true;

            if (AIEffectMatchHelper.IsMatch(Repository.Game.AISystem.ExpandVitalityEffect, actionEffect) &&
                    AIEffectMatchHelper.IsMatch(actionEffect, Opponent.Actor.Guid, _combatant.Actor) && actionEffect.Magnitude < 0)
                return true;

            return false;
        }

        private List<PrerequisiteWrapperBase> GetDefensiveBehaviorActions(IEnumerable<PrerequisiteWrapperBase> actions)
        {
            List<PrerequisiteWrapperBase> actionsWithEffect = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase action in actions)
            {
                if (IsDefensiveAction(action))
                    actionsWithEffect.Add(action);
            }

            return actionsWithEffect;
        }

        private bool IsDefensiveAction(PrerequisiteWrapperBase action)
        {
            // An option is defensive if it is not aggressive and its first effect is absent or
            // targets the opponent, the combatant, or either side's familiar; an option aimed at
            // anyone else falls in neither group.
            return !IsAggressiveAction(action) &&
                   (action.FirstEffect == null || IsValidCombatTarget(action.FirstEffect));
        }

        private bool IsValidCombatTarget(Effect actionEffect)
        {
            if (CombatAIHelper.IsMatch(actionEffect, Opponent.Actor.Guid, _combatant.Actor))
                return true;

            if (CombatAIHelper.IsMatch(actionEffect, _combatant.Actor.Guid, _combatant.Actor))
                return true;

            Familiar familiar = _combatant.GetFamiliar();
            if (familiar != null && CombatAIHelper.IsMatch(actionEffect, familiar.Guid, _combatant.Actor))
                return true;

            familiar = Opponent.GetFamiliar();
            return familiar != null && CombatAIHelper.IsMatch(actionEffect, familiar.Guid, _combatant.Actor);
        }

        private List<PrerequisiteWrapperBase> GetAvailableAIOptions(CombatRound round)
        {
            List<PrerequisiteWrapperBase> availableOptions = new List<PrerequisiteWrapperBase>();
            PrerequisiteSystem prerequisiteSystem = Repository.Game.PrerequisiteSystem;
            // The derived options and the special actions are merged into one list, and the
            // foreach casts every element to ActionEntityBase, so any entry of another type throws
            // InvalidCastException.
            List<PersistEntity> actions = GetAIOptions();
            AddSpecialActions(actions);

            foreach (ActionEntityBase actionEntity in actions)
            {
                if (!IsValidActionEntityBase(actionEntity, round))
                    continue;

                PrerequisiteWrapperBase wrapOption = AIHelper.WrapAIOption(_combatant.Actor, actionEntity);
                // An option is skipped when wrapping yields null, when it equals an action already
                // scheduled in this round, or when the prerequisite system rejects it for the
                // actor.
                if (wrapOption == null || !IsValidActionWrapper(wrapOption, round)
                    || !prerequisiteSystem.CheckPrerequisite(_combatant.Actor, wrapOption.Prerequisite))
                    continue;

                availableOptions.Add(wrapOption);
            }

            return availableOptions;
        }

        private bool IsValidActionEntityBase(ActionEntityBase action, CombatRound round)
        {
            // The entity must be usable in duels and cost no more than the round's remaining
            // points; for example, a DuelCost of 3 is rejected with 2 points left, while a
            // DuelCost of 2 is accepted.
            decimal remainedPoint = round.GetRemainedPoint();

            if (!action.DuelUse || action.DuelCost > remainedPoint)
                return false;

            // For a character casting a spell, the spell's pheme count must fit the palette size
            // limit, and both the spell and every one of its phemes must be known at full
            // information level.
            if (_combatant.Actor is Character && action is Spell)
            {
                if (((Spell)action).Phemes.Count > _combatant.Palette.SizeLimit)
                    return false;

                if (Repository.Game.InformationSystem.GetInformationLevel(_combatant.Actor as Character, action) != Objects.InformationLevel.Full)
                    return false;

                foreach (Pheme pheme in ((Spell)action).Phemes)
                {
                    if (Repository.Game.InformationSystem.GetInformationLevel(_combatant.Actor as Character, pheme) !=
                        Objects.InformationLevel.Full)
                        return false;
                }
            }

            return true;
        }

        private bool IsValidActionWrapper(PrerequisiteWrapperBase entity, CombatRound round)
        {
            foreach (CombatSchedulerItem combatSchedulerItem in round.Actions)
            {
                // Compares the wrapper with each scheduled item's Action using ==, so an option
                // counts as already used only when that comparison succeeds.
                if (entity == combatSchedulerItem.Action)
                    return false;
            }

            return true;
        }

        #endregion
    }
}

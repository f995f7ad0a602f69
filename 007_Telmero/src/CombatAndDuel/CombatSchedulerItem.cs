/*
 * Wraps one scheduled action for combat or a duel and exposes its name, duration, duration type
 * and duel cost, each computed on every read. For use-ability/spell actions, these values come
 * from the used spell or ability's action entity rather than from the outer action. The static
 * helpers apply the same rule to any prerequisite wrapper, so callers can use them without
 * creating an item.
 */
using System;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.CombatAndDuel
{
    public class CombatSchedulerItem
    {
        private ActionEx _action;

        public CombatSchedulerItem(ActionEx action)
        {
            Action = action;
        }

        public ActionEx Action
        {
            get { return _action; }
            set
            {
                // A null action is rejected here, so the constructor also throws
                // ArgumentNullException for null.
                if (value == null)
                    throw new ArgumentNullException();

                _action = value;
            }
        }

        public decimal DuelCost
        {
            get { return GetDuelCost(); }
        }


        /// <summary>
        /// Nome da ação a ser apresentado na saída.
        /// </summary>
        public string DisplayName
        {
            get { return GetDisplayName(); }
        }


        /// <summary>
        /// Duração de execução da ação no tempo.
        /// </summary>
        public int Duration
        {
            get { return GetDuration(); }
        }

        /// <summary>
        /// Tipo da duração de execução da ação no tempo.
        /// </summary>
        public DurationType DurationType
        {
            get { return GetDurationType(); }
        }

        /// <summary>
        /// Returns the used spell or ability's entity for use-ability/spell actions, and otherwise
        /// the action's own entity.
        /// </summary>
        public static ActionEntityBase GetActionEntityBase(PrerequisiteWrapperBase action)
        {
            if (action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper.ActionEntity;

            return action.ActionEntity;
        }


        public static decimal GetDuelCost(PrerequisiteWrapperBase action)
        {
            if (action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper.ActionEntity.DuelCost;

            return action.ActionEntity.DuelCost;
        }

        public static bool DuelUse(PrerequisiteWrapperBase action)
        {
            if (action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper.ActionEntity.DuelUse;

            return action.ActionEntity.DuelUse;
        }

        /// <summary>
        /// DisplayName
        /// </summary>
        public override string ToString()
        {
            return GetDisplayName();
        }

        private DurationType GetDurationType()
        {
            if (_action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)_action).UseEntityWrapper.ActionEntity.DurationType;

            return _action.ActionEntity.DurationType;
        }

        private int GetDuration()
        {
            if (_action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)_action).UseEntityWrapper.ActionEntity.Duration;

            return _action.ActionEntity.Duration;
        }

        private string GetDisplayName()
        {
            if (_action is SpecialActionUseAbilitySpellEx)
            {
                SpecialActionUseAbilitySpellEx spellAbilityUseAction = (SpecialActionUseAbilitySpellEx)_action;
                if (spellAbilityUseAction.UseEntityWrapper is AbilityEx)
                {
                    AbilityEx ability = (AbilityEx)spellAbilityUseAction.UseEntityWrapper;
                    // Without an item the ability name is shown alone. With one, the item name
                    // follows in parentheses, as "Ability (Item)".
                    if (ability.ItemInstance == null)
                        return ability.Ability.DisplayName;

                    return string.Format("{0} ({1})", ability.Ability.DisplayName, ability.ItemInstance.DisplayName);
                }
                else
                    return spellAbilityUseAction.UseEntityWrapper.ActionEntity.DisplayName;
            }

            // Other actions show the display name of their Action, not of their ActionEntity.
            return _action.Action.DisplayName;
        }

        private decimal GetDuelCost()
        {
            if (_action is SpecialActionUseAbilitySpellEx)
                return ((SpecialActionUseAbilitySpellEx)_action).UseEntityWrapper.ActionEntity.DuelCost;

            // Unlike the static GetDuelCost, which reads ActionEntity.DuelCost, this reads the
            // cost from Action.
            return _action.Action.DuelCost;
        }
    }
}

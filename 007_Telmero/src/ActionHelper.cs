/*
 * Helpers for game actions: making a fresh wrapper of an action, comparing two actions, and
 * recognising the built-in special actions. Cloning picks the wrapper type by testing the action's
 * concrete type and passes only the initiator and entity to WrapperProvider. Other state of the
 * original is not carried over, except in the use-ability/spell case, which also rebuilds the
 * wrapped spell or ability. The system-action check compares references against the action system
 * held by the game repository.
 */
using Telmero.Storage;
using Telmero.Wrappers;
using Common;
using ContentModel;
using System;

namespace Telmero
{
    public static class ActionHelper
    {
        #region Clone

        /// <summary>
        /// Resolve runs on the clone, never on the original. A null input returns null without
        /// resolving anything.
        /// </summary>
        public static ActionEx CloneAndResolveAction(ActionEx actionEx)
        {
            ActionEx action = CloneActionEx(actionEx);
            if (action != null)
                action.Resolve();

            return action;
        }

        /// <summary>
        /// Retorna o clone da action passada como parâmetro.
        /// </summary>
        /// <param name="actionEx"></param>
        /// <returns></returns>
        public static ActionEx CloneActionEx(ActionEx actionEx)
        {
            if (actionEx == null)
                return null;

            ActionEx clonedActionEx;

            // Besides the outer wrapper, a new wrapper for the used spell or ability is built and
            // assigned to the clone. If the used wrapper is neither a spell nor an ability, the
            // clone's UseEntityWrapper is left as WrapperProvider created it.
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(actionEx.Initiator, actionEx.Entity, false);

                if (((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper is SpellEx)
                {
                    SpellEx spell = (SpellEx)(((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper);
                    SpellEx spellClone = WrapperProvider.WrapActionBaseEntity<SpellEx>(actionEx.Initiator, ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.Entity, false);
                    // The extra phemes are moved, not shared. They are added to the clone and then
                    // cleared from the original spell, so the original has none after cloning.
                    foreach (PhemeEx pheme in spell.AdditionalPhemes)
                        spellClone.AdditionalPhemes.Add(pheme);

                    spell.AdditionalPhemes.Clear();

                    ((SpecialActionUseAbilitySpellEx)clonedActionEx).UseEntityWrapper = spellClone;
                }
                else if (((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper is AbilityEx)
                {
                    AbilityEx abilityEx = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as AbilityEx;
                    // The ability clone is built from the same entity and keeps the original's
                    // item instance, if there is one.
                    AbilityEx cloneAbilityEx = WrapperProvider.WrapActionBaseEntity<AbilityEx>(actionEx.Initiator, ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper.Entity, false);
                    cloneAbilityEx.ItemInstance = abilityEx != null?abilityEx.ItemInstance : null;
                    ((SpecialActionUseAbilitySpellEx)clonedActionEx).UseEntityWrapper = cloneAbilityEx;
                }
            }
            else if (actionEx is SpecialActionRestEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionRestEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionAttendClassEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendClassEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionAttendDuelEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionAttendDuelEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDetentionEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDetentionEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionExamEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionExamEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionHallSessionsEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionHallSessionsEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionPraetextaCourtEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionPraetextaCourtEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDuelPaceEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelPaceEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDuelSaluteEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelSaluteEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDuelEscapeEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelEscapeEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDuelBreakCircleEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelBreakCircleEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else if (actionEx is SpecialActionDuelDefendEx)
            {
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelDefendEx>(actionEx.Initiator, actionEx.Entity, false);
            }
            else
            {
                // Any type not listed above, including other subtypes, is rewrapped as a plain
                // ActionEx.
                clonedActionEx = WrapperProvider.WrapActionBaseEntity<ActionEx>(actionEx.Initiator, actionEx.Entity, false);
            }

            return clonedActionEx;
        }

        #endregion

        /// <summary>
        /// Actions of different entity types never match. Two use-ability/spell actions match when
        /// they use the same spell or ability entity, so casts of two different spells differ. All
        /// other actions match only when they share the same Action reference.
        /// </summary>
        public static bool IsEqual(ActionEx firstActionEx, ActionEx secondActionEx)
        {
            if (ReflectionHelper.GetEntityType(firstActionEx) != ReflectionHelper.GetEntityType(secondActionEx))
                return false;

            if (firstActionEx is SpecialActionUseAbilitySpellEx &&
                    secondActionEx is SpecialActionUseAbilitySpellEx)
            {
                return ((SpecialActionUseAbilitySpellEx)firstActionEx).UseEntityWrapper.ActionEntity ==
                       ((SpecialActionUseAbilitySpellEx)secondActionEx).UseEntityWrapper.ActionEntity;
            }

            return firstActionEx.Action == secondActionEx.Action;
        }

        /// <summary>
        /// True only when the action is one of the action system's special entries, checked by
        /// reference. For example, SpecialDuelPace counts, while an ordinary content action does
        /// not.
        /// </summary>
        public static bool IsSystemAction(ContentModel.Action action)
        {
            return action == Telmero.Storage.Repository.Game.ActionSystem.SpecialRest ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDetention ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialAttendDuel ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialCourt ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialHallSession ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialUseItem ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialUseAbility ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialCastSpell ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialExam ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialAttendClass ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDeusExMachina ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialShelvedEffects ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDuelPace ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDuelSalute ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDuelEscape ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDuelBreakCircle ||
                action == Telmero.Storage.Repository.Game.ActionSystem.SpecialDuelDefend;
        }
    }
}

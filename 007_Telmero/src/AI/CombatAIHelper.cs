/*
 * Helpers for combat AI: they check whether a combatant's palette can pay for a spell, turn a
 * chosen spell, ability or action wrapper into an ActionEx that can be run, and test whether an
 * effect's target selection matches a given initiator. The ActionEx built by GetActionEx for a
 * spell is the kind EnoughPhemesInPallete can inspect.
 */
using System;
using System.Collections.Generic;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Telmero.CombatAndDuel;

namespace Telmero.AI
{
    public static class CombatAIHelper
    {
        /// <summary>
        /// Only spell-use actions can pass; any other ActionEx, or one whose wrapped entity is not
        /// a SpellEx, returns false.
        /// </summary>
        public static bool EnoughPhemesInPallete(Combatant combatant, ActionEx actionEx)
        {
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                var spellEx = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
                if (spellEx == null)
                    return false;

                // The palette is copied so the removals below leave it unchanged, and each needed
                // pheme uses up one palette entry. With palette [A, B, C] and spell [A, A, B], the
                // second A finds nothing left and the result is false.
                var phemes = new List<Pheme>(combatant.Palette.Phemes);
                foreach (Pheme item in spellEx.Spell.Phemes)
                {
                    if (phemes.Contains(item))
                        phemes.Remove(item);
                    else
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spells are wrapped in the cast-spell action and abilities in the use-ability action,
        /// each holding the original wrapper; anything else must already be an ActionEx, or the
        /// final cast throws InvalidCastException.
        /// </summary>
        public static ActionEx GetActionEx(PersistEntity initiator, PrerequisiteWrapperBase wrapOption)
        {
            if (wrapOption == null)
                return null;

            if (wrapOption is SpellEx)
            {
                var actionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(initiator, Repository.Game.ActionSystem.SpecialCastSpell);
                actionEx.UseEntityWrapper = wrapOption;
                return actionEx;
            }

            if (wrapOption is AbilityEx)
            {
                var actionEx = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(initiator, Repository.Game.ActionSystem.SpecialUseAbility);
                actionEx.UseEntityWrapper = wrapOption;
                return actionEx;
            }

            return (ActionEx)wrapOption;
        }

        /// <summary>
        /// A missing or empty target path, or a path that yields no selection info, counts as no
        /// match.
        /// </summary>
        public static bool IsMatch(Effect source, Guid initiatorGuid, PersistEntity ownerOfEffect)
        {
            if (source.Target == null || source.Target.Path.Count == 0)
                return false;

            var targetPath = new SelectionPath(source.Target);
            var selectionInfo = AIEffectMatchHelper.GetSelectionInfo(targetPath);
            if (selectionInfo == null)
                return false;

            return AIEffectMatchHelper.IsInitiatorMatch(selectionInfo, initiatorGuid, ownerOfEffect);
        }
    }
}

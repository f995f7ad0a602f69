/*
 * Chooses a combat target for an AI-driven action from the current combat's challenger and
 * challenged. For both familiars and other actors it answers by the node's resolve type
 * (Character, Monster or Familiar). It picks the acting side for most beneficial actions and the
 * opposing side otherwise. If the node resolves none of these types, a pheme candidate list is
 * answered from the AI's selected spell, and anything else goes to the inherited ChoiceEntity.
 */
using System.Collections.Generic;
using Telmero.CombatAndDuel;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.Resolving.Strategy;

using Telmero.Statistic;

namespace Telmero.Resolving.Selectors
{
    [System.Serializable]
    public class CombatAIChoiceOfSelector : DefaultAIChoiceOfSelector
    {
        #region Methods

        public override PersistEntity Choice(ChoiceOfContext context)
        {
            // An invalid context or no running combat means no choice.
            if (IsValidContext(context) == false || Repository.Game.CombatSystem.CurrentCombat == null)
            {
                return null;
            }

            AttributedActor playerActor = context.Initiator;
            AttributedActor challenger = Repository.Game.CombatSystem.CurrentCombat.Challenger.Actor;
            AttributedActor challenged = Repository.Game.CombatSystem.CurrentCombat.Challenged.Actor;

            ActionEntityBase option = context.Action.ActionEntity;
            // In both branches every matched resolve type returns, so the pheme and ChoiceEntity
            // steps below run only when the node resolves none of Character, Monster or Familiar.
            if (playerActor is Familiar)
            {
                if (context.NodeItem.GetResolveType(typeof(Character)))
                {
                    if (option.IsBeneficialType())
                    {
                        // A beneficial action from a familiar aims at the familiar's own
                        // character.
                        return ((Familiar)playerActor).Character;
                    }
                    else
                    {
                        return FamiliarChoiseNotBeneficialTarget<Character>((Familiar)playerActor, challenger, challenged);
                    }
                }
                else if (context.NodeItem.GetResolveType(typeof(Monster)))
                {
                    if (option.IsBeneficialType())
                    {
                        // Beneficial familiar actions on monsters take any candidate at random.
                        return GetRandomEntity(context.Entities);
                    }
                    else
                    {
                        return FamiliarChoiseNotBeneficialTarget<Monster>((Familiar)playerActor, challenger, challenged);
                    }
                }
                else if (context.NodeItem.GetResolveType(typeof(Familiar)))
                {
                    if (option.IsBeneficialType())
                    {
                        return playerActor;
                    }

                    // not beneficial ability usage
                    AttributedActor opponent = ((Familiar)playerActor).Character == challenger ? challenged : challenger;
                    // Gives the opposing character's familiar, or null when the opponent is not a
                    // Character or has no familiar.
                    return opponent is Character && ((Character)opponent).Familiar != null ? ((Character)opponent).Familiar : null;
                }
            }
            else
            {
                if (context.NodeItem.GetResolveType(typeof(Character)))
                {
                    return CharacterMonsterChoiseNotBeneficialTarget<Character>(playerActor, challenger, challenged, option);
                }
                else if (context.NodeItem.GetResolveType(typeof(Monster)))
                {
                    return CharacterMonsterChoiseNotBeneficialTarget<Monster>(playerActor, challenger, challenged, option);
                }
                else if (context.NodeItem.GetResolveType(typeof(Familiar)))
                {
                    // The familiar of the character a Character target would be: the initiator's
                    // own for a beneficial action, else the opponent's.
                    var familiarOwner = CharacterMonsterChoiseNotBeneficialTarget<Character>(playerActor, challenger, challenged, option) as Character;
                    return familiarOwner != null ? familiarOwner.Familiar : null;
                }
            }

            // An empty candidate list gives null before the first entry is inspected.
            if (context.Entities.Count == 0)
            {
                return null;
            }

            PersistEntity persistEntity = context.Entities[0];
            // Check for Pheme Resolution
            if (persistEntity is Pheme)
            {
                // A familiar's combatant is looked up through its character.
                AttributedActor actor = playerActor is Familiar ? ((Familiar)playerActor).Character : context.Initiator;
                Combatant actorCombatant = Repository.Game.CombatSystem.CurrentCombat.GetCombatant(actor);

                if (actorCombatant != null && actorCombatant is CombatantAI && ((CombatantAI)actorCombatant).AI.SelectedSpell != null)
                {
                    ActionEx selectedSpell = ((CombatantAI)actorCombatant).AI.SelectedSpell;

                    if (selectedSpell is SpecialActionUseAbilitySpellEx && ((SpecialActionUseAbilitySpellEx)selectedSpell).UseEntityWrapper is SpellEx)
                    {
                        SpellEx spell = ((SpellEx)((SpecialActionUseAbilitySpellEx)selectedSpell).UseEntityWrapper);

                        // Copies the spell's phemes so that removing those already on the palette
                        // leaves the spell untouched: phemes {A, B, C} with A on the palette leave
                        // {B, C} to pick from.
                        IList<Pheme> available = new List<Pheme>(spell.Spell.Phemes);

                        foreach (Pheme pheme in actorCombatant.Palette.Phemes)
                        {
                            if (available.Contains(pheme))
                            {
                                available.Remove(pheme);
                            }
                        }

                        // Special Case all phemes are in our palette
                        // Let's just return a random pheme
                        if (available.Count == 0)
                        {
                            return GetRandomEntity(spell.Spell.Phemes);
                        }

                        return GetRandomEntity(available);
                    }
                }
            }

            // Non-pheme lists, and pheme lists without an AI spell in the expected wrapper shape,
            // use the inherited choice.
            return ChoiceEntity(playerActor, context.Entities);
        }

        private PersistEntity FamiliarChoiseNotBeneficialTarget<T>(AttributedActor initiator, AttributedActor challenger, AttributedActor challenged)
        {
            // Same opponent rule as the Familiar branch; the result is null unless the opponent is
            // of type T.
            AttributedActor opponent = ((Familiar)initiator).Character == challenger ? challenged : challenger;

            return opponent is T ? opponent : null;
        }

        private PersistEntity CharacterMonsterChoiseNotBeneficialTarget<T>(AttributedActor initiator, AttributedActor challenger, AttributedActor challenged, ActionEntityBase option)
        {
            // Beneficial actions target the initiator itself, but only when it is of the requested type.
            if (option.IsBeneficialType())
            {
                return initiator is T ? initiator : null;
            }

            AttributedActor opponent = initiator == challenger ? challenged : challenger;
            // The result is the opponent when it is of the requested type; otherwise null.
            return opponent is T ? opponent : null;
        }

        #endregion
    }
}

/*
 * Picks a target entity for an AI-driven choice step, steered by the AI option that caused it.
 * Choice asks the GetSource delegate to fill an AISourceEffectEvengArgs with the option source,
 * then tries in turn a possible rival, a concrete target named by the source effect, and, for
 * nodes that resolve to characters, a preference list chosen by whether the option is hostile or
 * beneficial. GetCharacterUsingGloryChance makes the final pick from such a list, favouring
 * characters with glory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.Storage;
using Telmero.AI;
using Telmero.Favor;
using ContentModel;

namespace Telmero.Resolving.Selectors
{
	/// <summary>
	/// Carries the option source back from the GetSource delegate; it starts empty and stays null
	/// if no handler sets it.
	/// </summary>
	public class AISourceEffectEvengArgs
    {
        private AIOptionSource _optionSource;

        public AIOptionSource OptionSource
        {
            get { return _optionSource; }
            set { _optionSource = value; }
        }
	}

    /// <summary>
    /// SchedulerAIChoiceOfSelector class
    /// </summary>
    [Serializable]
    public class SchedulerAIChoiceOfSelector : DefaultAIChoiceOfSelector
    {
        AISourceEffectDelegate _sourcePointer;

        /// <summary>
        /// Without a delegate, every choice for a student falls back to a random context entity, or
        /// null when there are no entities.
        /// </summary>
        public AISourceEffectDelegate GetSource
        {
            get { return _sourcePointer; }
            set { _sourcePointer = value; }
        }

        /// <summary>
        /// <see cref="ChoiceOfSelector.Choice"/>
        /// </summary>
        public override PersistEntity Choice(ChoiceOfContext context)
        {
            if (!IsValidContext(context))
                return null;

            IList<PersistEntity> contextEntities = context.Entities;
            Student student = context.Initiator as Student;

            // Initiators that aren't students get a random context entity with no AI preference.
            if (student == null)
            {
                return GetRandomEntity(contextEntities);
            }

            AISourceEffectEvengArgs args = new AISourceEffectEvengArgs(); 
            if(GetSource != null)
                GetSource(args);
            AIOptionSource sourceOption = args.OptionSource;

            if (sourceOption == null)
            {
                if (context.Entities != null)
                {
                    return RootDB.GetRandomObject(context.Entities);
                }
                return null;
            }

            // On the last node of a Character tree, a known possible rival is returned outright.
            if (context.NodeItem.NextNodeItem == null && sourceOption.PossibleRival != null && context.TreeKey == "Character")
            {
                return sourceOption.PossibleRival;
            }

            // For hostile options over characters, characters that the vendetta observer lists as
            // winners for the student are removed from context.Entities.
            if (sourceOption.Option.IsHostileType() && context.Entities[0] is Character)
            {
                context.Entities = context.Entities.Except(
                                        Repository.Game.VendettaSystem.Observer.
                                            GetWinners((Character)student
                                    ).OfType<PersistEntity>()).ToList();
            }
            Effect effect = sourceOption.SourceEffect;

            // A source effect whose target path selects a concrete Character or Relationship
            // entity fixes the answer to that entity.
            if (effect.Target != null && effect.Target.Path.Count > 0)
            {
                SelectionInfo selection = AIEffectMatchHelper.GetSelectionInfo(new SelectionPath(effect.Target));

                if (selection.Tree.Key == "Character" || selection.Tree.Key == "Relationship")
                {
                    if (selection.MatchType == MatchType.Concrete)
                    {
                        return Repository.GetObject(selection.LastNodeItem.EntityID);
                    }
                }
            }
            // Hostile options try vendetta rivals (only when the roll with 50 plus the student's
            // prosecution succeeds, e.g. prosecution 20 gives chance value 70), then
            // low-relationship, then non-positive-relationship characters, then the context's
            // characters. Beneficial options try clique members (roll with 75, clique required),
            // then GetCharacters with argument 5, then positive-relationship characters, then the
            // context's characters. Other options use the context's characters directly.
            if (context.NodeItem.GetResolveType(typeof(Character)))
            {
                int prosecutionChance = student.Prosecution;
                ActionEntityBase option = sourceOption.Option;

                if (option.IsHostileType())
                {
                    if (ChanceGenerator.ChanceLessOrEqualRealized(50 + prosecutionChance))
                    {
                        var vendettaList = Repository.Game.VendettaSystem.GetVendettaList(student);
                        if (vendettaList.Count > 0)
                        {
                            return GetCharacterUsingGloryChance(sourceOption, vendettaList.Select(p => p.Rival).ToList());
                        }
                    }
                    List<Character> lowLelationshipCharacters = Repository.Game.RelationshipSystem.GetLowRelationshipCharacters(student);
                    if (lowLelationshipCharacters.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, lowLelationshipCharacters);
                    }
                    List<Character> nonPositiveRelationshipCharacters = Repository.Game.RelationshipSystem.GetNonPositiveRelationshipCharacters(student);
                    if (nonPositiveRelationshipCharacters.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, nonPositiveRelationshipCharacters);
                    }
                    if (contextEntities.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, contextEntities.OfType<Character>().ToList());
                    }
                    return null;
                }
                if (option.IsBeneficialType())
                {
                    if (ChanceGenerator.ChanceLessOrEqualRealized(75))
                    {
                        // When the roll succeeds and the student has a clique, the clique's
                        // characters are used even if that list is empty, in which case the result
                        // is null.
                        if (((Character)student).Clique != null)
                            return GetCharacterUsingGloryChance(sourceOption, ((Character)student).Clique.Characters);
                    }
                    List<Character> friendsCharacters = Repository.Game.RelationshipSystem.GetCharacters(student, 5);
                    if (friendsCharacters.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, friendsCharacters);
                    }
                    List<Character> positiveRelationshipCharacters = Repository.Game.RelationshipSystem.GetPositiveRelationshipCharacters(student);
                    if (positiveRelationshipCharacters.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, positiveRelationshipCharacters);
                    }
                    if (contextEntities.Count > 0)
                    {
                        return GetCharacterUsingGloryChance(sourceOption, contextEntities.OfType<Character>().ToList());
                    }
                    return null;
                }
                if (contextEntities.Count > 0)
                {
                    return GetCharacterUsingGloryChance(sourceOption, contextEntities.OfType<Character>().ToList());
                }
                return null;
            }
            // Nodes that don't resolve to characters go to the base ChoiceEntity.
            return ChoiceEntity(context.Initiator, contextEntities);
        }

        /// <summary>
        /// Null for a missing or empty list or an effect with no target path. Sums the positive
        /// glory of listed characters, caps it at 25 and uses it as the chance to pick among those
        /// with glory; otherwise any listed character is picked. E.g. glories 10, 0 and 30 sum to
        /// 40, capped to 25: on a successful roll one of the two glory holders is chosen, otherwise
        /// any of the three.
        /// </summary>
        private PersistEntity GetCharacterUsingGloryChance(AIOptionSource source, IList<Character> list)
        {
            if (list == null || list.Count == 0 || IsEmptyTarget(source.SourceEffect))
                return null;
 
            int gloryChance = 0;
            List<Character> characterWithGlory= new List<Character>();

            foreach (Character character in list)
            {
                int glory = Repository.Game.StatisticSystem.GetEntityValue(character, Statistic.StatisticKey.Glory);
                if (glory > 0)
                {
                    gloryChance += glory;
                    characterWithGlory.Add(character);
                }
            }

            if (gloryChance > 25)
                gloryChance = 25;

            if (characterWithGlory.Count > 0 && ChanceGenerator.ChanceLessOrEqualRealized(gloryChance))
            {
                return characterWithGlory[RandomGenerator.Next(characterWithGlory.Count)];
            }
            return list[RandomGenerator.Next(list.Count)];
        }

        /// <summary>
        /// A missing target and an empty path both count as an empty target.
        /// </summary>
        private bool IsEmptyTarget(Effect sourceEffect)
        {
            if (sourceEffect.Target == null || sourceEffect.Target.Path.Count == 0)
                return true;

            return false;
        }
    }    
}

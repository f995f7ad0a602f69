/*
 * Makes AI choices among candidate entities. Choice returns a random entity from a valid context.
 * ChoiceEntity, for derived selectors, picks according to the kind of the first candidate. It uses
 * the initiator's current abilities, actions, spells or skills, read from the character system for
 * students and from the statistic system otherwise.
 */
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telmero.Resolving.Selectors
{
    using Ability = ContentModel.Ability;
    [Serializable]
    public class DefaultAIChoiceOfSelector : IResolverChoiceSelector
    {
        public virtual PersistEntity Choice(ChoiceOfContext context)
        {
            if (!IsValidContext(context))
            {
                return null;
            }
            PersistEntity result = GetRandomEntity(context.Entities);
            return result;
        }

        /// <summary>
        /// A context is valid when it and its entity collection are non-null; an empty collection
        /// still passes.
        /// </summary>
        public bool IsValidContext(ChoiceOfContext context)
        {
            if (context == null || context.Entities == null)
            {
                return false;
            }
            return true;
        }

        protected PersistEntity GetRandomEntity(IEnumerable entities)
        {
            return RootDB.GetRandomObject(entities);
        }

        /// <summary>
        /// entities must be non-null, and an empty list gives null. Only the first entity's type
        /// selects the strategy, so a mixed list is handled as that type.
        /// </summary>
        protected PersistEntity ChoiceEntity(AttributedActor initiator, IList<PersistEntity> entities)
        {
            if (entities.Count == 0) return null;
            var cs = Repository.Game.CharacterSystem;
            var statistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
            var entity = entities[0];
            PersistEntity result = null;
            if (entity is Ability)
            {
                // Returns the first candidate the initiator doesn't already have, or null when it
                // has them all.
                var entitiesInner = initiator is Student ? cs.GetValues(initiator, StatisticKey.Abilities) : statistic.GetValues(StatisticKey.Abilities);
                foreach (var item in entities)
                {
                    if (!entitiesInner.Contains(item))
                    {
                        result = item;
                        break;
                    }
                }
                return result;
            }
            else if (entity is ContentModel.Action)
            {
                var entitiesInner = initiator is Student ? cs.GetValues(initiator, StatisticKey.Actions) : statistic.GetValues(StatisticKey.Actions);
                foreach (var item in entities)
                {
                    if (!entitiesInner.Contains(item))
                    {
                        result = item;
                        break;
                    }
                }
                return result;
            }
            else if (entity is Spell)
            {
                // Spells are chosen from those the initiator already knows, not from the candidate
                // list. Each spell gets the initiator's level in the skill of its first roll, or 0
                // when that is missing.
                var entitiesInner = initiator is Student ? cs.GetValues(initiator, StatisticKey.Spells).ToArray() : statistic.GetValues(StatisticKey.Spells).ToArray();
                if (entitiesInner.Length > 0)
                {
                    var skillsLevels = new int[entitiesInner.Length];
                    for (int i = 0; i < entitiesInner.Length; i++)
                    {
                        skillsLevels[i] = 0;
                        if (((Spell)entitiesInner[i]).Rolls.Count > 0)
                        {
                            var roll = ((Spell)entitiesInner[i]).Rolls[0];
                            if (roll.Roll != null && roll.Roll.Initiator != null && roll.Roll.Initiator.Skill != null)
                            {
                                skillsLevels[i] = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, roll.Roll.Initiator.Skill);
                            }
                        }
                    }
                    // Sorts the spells together with their levels in ascending order, then
                    // collects from the end every spell tied at the top level. E.g. levels [5, 3,
                    // 5] sort to [3, 5, 5], and one of the two level-5 spells is picked at random.
                    Array.Sort(skillsLevels, entitiesInner);
                    var maxLevelPersistEntities = new List<Spell>
                    {
                        (Spell)entitiesInner[skillsLevels.Length - 1]
                    };
                    for (int i = skillsLevels.Length - 2; i >= 0; i--)
                    {
                        if (skillsLevels[i] != skillsLevels[skillsLevels.Length - 1])
                        {
                            break;
                        }
                        maxLevelPersistEntities.Add((Spell)entitiesInner[i]);
                    }
                    result = RootDB.GetRandomObject(maxLevelPersistEntities);
                    return result;
                }
                return null;
            }
            else if (entity is Skill)
            {
                // Elements of the skill values must be ActorSkill. ToList makes a working copy
                // that GetAttributedSkillsAndCompress shrinks, leaving skillsOriginal as it is.
                var skillsOriginal = initiator is Student ? cs.GetValues(initiator, StatisticKey.Skills) : statistic.GetValues(StatisticKey.Skills);
                var skills = skillsOriginal.ToList();
                if (skills.Count > 0)
                {
                    var attributes = (AttributeType[])Enum.GetValues(typeof(AttributeType));
                    var attributesData = new int[attributes.Length];
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        attributesData[i] = Repository.Game.StatisticSystem.GetEntityStatistic(initiator).GetValue(StatisticKeyHelper.GetAttributeStatisticKey(attributes[i]));
                    }
                    // Attributes are sorted by the initiator's value for each, and skills whose
                    // dominant attribute shares the highest value are gathered. E.g. values 4, 7
                    // and 7 take the skills of both attributes at 7.
                    Array.Sort(attributesData, attributes);
                    var maxLevelSkills = GetAttributedSkillsAndCompress(attributes[attributes.Length - 1], skills);
                    for (int i = attributes.Length - 2; i >= 0; i--)
                    {
                        if (attributesData[i] != attributesData[attributes.Length - 1])
                        {
                            break;
                        }
                        maxLevelSkills.AddRange(GetAttributedSkillsAndCompress(attributes[i], skills));
                    }
                    if (maxLevelSkills.Count > 0)
                    {
                        return RootDB.GetRandomObject(maxLevelSkills) as Skill;
                    }
                    // When no known skill has one of the top attributes as its dominant attribute,
                    // any known skill is picked at random.
                    return ((ActorSkill)RootDB.GetRandomObject(skillsOriginal)).Skill;
                }
                return null;
            }
            // Candidates of any other type are chosen at random.
            return GetRandomEntity(entities);
        }

        /// <summary>
        /// Walks backwards so RemoveAt doesn't shift entries still to be visited. Matched skills
        /// leave the list, so later calls scan only what remains.
        /// </summary>
        private List<Skill> GetAttributedSkillsAndCompress(AttributeType attributeType, List<PersistEntity> skills)
        {
            var result = new List<Skill>();
            for (int i = skills.Count - 1; i >= 0; i--)
            {
                var skill = ((ActorSkill)skills[i]).Skill;
                if (skill.DominantAttribute == attributeType)
                {
                    result.Add(skill);
                    skills.RemoveAt(i);
                }
            }
            return result;
        }
    }
}

/*
 * Advances an actor's research skills one level at a time. The public ResearchSkill validates the
 * request, gives the actor the skill through the skill system and passes the resulting ActorSkill
 * to the private overload. That overload compares the offered power plus the stored bonus with the
 * threshold of the next level. Power that falls short is banked in _researchBonus per ActorSkill
 * and counts toward later attempts, and a level-up clears it. The bank is saved and loaded with
 * the rest of the system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    [Serializable]
    public class ResearchSystem: BaseSystem
    {
        /// <summary>
        /// Power banked from attempts that fell short, keyed by actor skill. An entry is removed
        /// when that skill levels up.
        /// </summary>
        private Dictionary<ActorSkill, int> _researchBonus = new Dictionary<ActorSkill,int>();

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteDictionary(_researchBonus, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // ReadDictionary receives the existing dictionary instead of returning one, so the
            // field is not reassigned.
            PersistEntitySerializer.ReadDictionary(_researchBonus, stream);
        }

        public bool ResearchSkill(PersistEntity initiator, AttributedActor actor, Skill skill, int power, IPerksEffectsWrapper perksEffectsWrapper, out int necessaryPoints)
        {
            // necessaryPoints stays 0 on every early rejection and also when the skill has no next
            // level.
            necessaryPoints = 0;

            if (initiator == null || actor == null || skill == null ||!skill.IsResearch)
            {
                return false;
            }

            // The player cannot research skills whose name starts with AI_.
            if(actor == Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return false;
            }

            bool prerequsite = Repository.Game.PrerequisiteSystem.CheckPrerequisite(actor, skill.Prerequisite);

            if (!prerequsite)
            {
                return false;
            }
            
            // The skill is added at level 0 before the lookup, so GetActorSkill can find it on the
            // very first attempt.
            Repository.Game.SkillSystem.AddSkill(initiator, actor, skill, 0, perksEffectsWrapper);

            ActorSkill actorSkill = Repository.Game.SkillSystem.GetActorSkill(actor, skill);

            if(actorSkill != null)
            {
                int points;
                bool result = ResearchSkill(initiator, actorSkill, power, perksEffectsWrapper, out points);
                necessaryPoints = points;
                return result;
            }

            return false;
        }

        private bool ResearchSkill(PersistEntity initiator, ActorSkill actorSkill, int power, IPerksEffectsWrapper perksEffectsWrapper, out int necessaryPoints)
        {
            necessaryPoints = 0;

            if (initiator == null || actorSkill == null || !actorSkill.Skill.IsResearch)
            {
                return false;
            }
            
            if (actorSkill.Actor == Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return false;
            }

            EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            int currentLevel = statistic.GetValue(StatisticKey.SkillLevel);
            SkillLevelThreshold nextLevel = null;
            foreach(SkillLevelThreshold threshold in actorSkill.Skill.LevelThresholds)
            {
                // Looks for the threshold exactly one level above the current one, and if several
                // share that level the last one wins. If none matches, the method returns false
                // without touching the bonus.
                if(threshold.Level == currentLevel + 1)
                {
                    nextLevel = threshold;
                }
            }

            if (nextLevel != null)
            {
                // Example: threshold 100, banked 30 and power 50 give 80, so 50 is banked and
                // necessaryPoints becomes 100 - 80 = 20. A later power of 25 reaches 105, raises
                // the level and clears the bank.
                if(power + GetBonus(actorSkill) >= nextLevel.Threshold)
                {
                    statistic.SetValue(StatisticKey.SkillLevel, nextLevel.Level);
                    Repository.Game.SkillSystem.ApplySkillPerk(actorSkill, nextLevel.Level, perksEffectsWrapper);
                    ClearBonus(actorSkill);
                    return true;
                }
                else
                {
                    AddBonus(actorSkill, power);
                    necessaryPoints = nextLevel.Threshold - GetBonus(actorSkill);
                }
            }

            return false;
        }

        private void AddBonus(ActorSkill actorSkill, int value)
        {
            if(!_researchBonus.ContainsKey(actorSkill))
            {
                _researchBonus.Add(actorSkill, value);
            }
            else
            {
                _researchBonus[actorSkill] = _researchBonus[actorSkill] + value;
            }
        }
        
        private void ClearBonus(ActorSkill actorSkill)
        {
            if(actorSkill != null)
            {
                _researchBonus.Remove(actorSkill);
            }
        }

        private int GetBonus(ActorSkill actorSkill)
        {
            int result;

            if (_researchBonus.TryGetValue(actorSkill, out result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }
    }
}

/*
 * Runs the competition between colleges and students. It hands out merit rewards to colleges,
 * highest merit total first, and records which merits are granted in a list that is saved and
 * loaded with the system. It changes college merit totals and settles attempts to impress
 * instructors by rolling a compete skill, which moves the relationship level up or down by one.
 * For AI students it picks an instructor worth competing for, and when none qualifies it has them
 * expand a skill or seek information about an instructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.AI;
using Telmero.Feedback;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    using Ability = ContentModel.Ability;
    [Serializable]
    public class CompeteSystem : BaseSystem
    {
        #region Fields

        /// <summary>
        /// Merits already granted; ApplyMerit skips these, so a merit goes to colleges in at most
        /// one pass of ApplyReward's loop, across calls and save/load.
        /// </summary>
        private List<Merit> _appliedMerits = new List<Merit>();

        /// <summary>
        /// Subject path prefixes used by IsEffectSubjectContainsInstructor; they differ only in the
        /// last element, and only a match on the second also needs the instructor's Guid in the
        /// path.
        /// </summary>
        private static int[] s_path_1 = new int[] { 120001, 120002, 120014, 130004 };
        private static int[] s_path_2 = new int[] { 120001, 120002, 120014, 130005 };

        #endregion

        #region Methods

        #region Save and Load

        /// <summary>
        /// Saves the system to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // Written after the base data, in the same order LoadFromStream reads it back.
            PersistEntitySerializer.WritePersistEntityList(_appliedMerits, stream);
        }

        /// <summary>
        /// Loads the system from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _appliedMerits = PersistEntitySerializer.ReadPersistEntityList<Merit>(stream);
        }
        #endregion

        /// <summary>
        /// Applies the merit rewards to the colleges, highest merit total first.
        /// </summary>
        public void ApplyReward()
        {
            var list = new List<College>();
            foreach (PersistEntity persistEntity in Repository.GetList(typeof(College)))
            {
                if (persistEntity is College)
                    list.Add((College)persistEntity);
            }
            // The comparer sorts ascending by MeritTotal, so the highest totals sit at the end of
            // the list.
            list.Sort(new CollegeMeritTotalComparer());

            // Each pass takes every college tied at the highest remaining total. With totals [3,
            // 5, 5], the first pass rewards both 5s and the second rewards the 3.
            while (list.Count > 0)
            {
                var buffer = new List<Merit>();
                int maxPoint = Repository.Game.StatisticSystem.GetEntityValue(list[list.Count - 1], StatisticKey.MeritTotal);
                // Walking backwards keeps RemoveAt from shifting entries that are not yet visited.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (Repository.Game.StatisticSystem.GetEntityValue(list[i], StatisticKey.MeritTotal) == maxPoint)
                    {
                        ApplyMerit(list[i], buffer);
                        list.RemoveAt(i);
                    }
                }
                // Merits are recorded only after the whole tie group, so colleges with equal
                // totals can all receive the same merit, while later, lower groups cannot.
                _appliedMerits.AddRange(buffer);
            }
        }

        /// <summary>
        /// Only the sign of magnitude counts: power is added, subtracted, or ignored when magnitude
        /// is 0. A total of 10 with magnitude -3 and power 4 becomes 6, which is read back into
        /// collegeTotals.
        /// </summary>
        public SystemExecutionResult EarnMerit(Character initiator, int magnitude, int power, College college, out int collegeTotals)
        {
            if (initiator == null || college == null)
            {
                collegeTotals = 0;
                return SystemExecutionResult.DefaultFailure;
            }

            int collegeTotal = Repository.Game.StatisticSystem.GetEntityValue(college, StatisticKey.MeritTotal);
            var statistic = Repository.Game.StatisticSystem.GetEntityStatistic(college);
            var key = StatisticKey.MeritTotal;
            int sign = Math.Sign(magnitude);
            int newPoints = collegeTotal + (sign * power);

            statistic.SetValue(key, newPoints);
            collegeTotals = Repository.Game.StatisticSystem.GetEntityValue(college, StatisticKey.MeritTotal);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Succeeds only when a compete skill is found and the rolled power is strictly above its
        /// Value, raising the relationship by one. Any other outcome, including no compete skill,
        /// lowers it by one.
        /// </summary>
        public SystemExecutionResult ImpressInstructor(Character initiator, Instructor instructor, out int relationshipLevel)
        {
            CompeteSkill competeSkill = GetCompeteSkill(initiator, instructor);
            if (competeSkill != null)
            {
                ContentModel.AttributeType dominantAttribute = competeSkill.Skill.DominantAttribute;
                int power = Repository.Game.RollSystem.Power(initiator, competeSkill.Skill, dominantAttribute);
                if (power > competeSkill.Value)
                {
                    Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, instructor, 1);
                    relationshipLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, instructor);
                    return SystemExecutionResult.Success;
                }
            }
            Repository.Game.RelationshipSystem.ExpandRelationshipLevel(initiator, instructor, -1);
            relationshipLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, instructor);
            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Only instructors with the highest relationship are considered. Since both chances are 0
        /// without full information, the success test removes every instructor the student does not
        /// fully know.
        /// </summary>
        public Instructor GetAIInstructor(Student initiator)
        {
            if (initiator == null)
                return null;

            List<Instructor> list = Repository.Game.RelationshipSystem.GetHighestRelationshipInstructors(initiator);
            // A copy is filtered so the full list stays available for the fallback below.
            var competeList = new List<Instructor>(list);
            for (int i = competeList.Count - 1; i >= 0; i--)
            {
                if (GetProbabilityFailureChance(initiator, competeList[i]) > 50 || GetProbabilitySuccessChance(initiator, competeList[i]) < 50)
                    competeList.RemoveAt(i);
            }

            // With no candidate, the student expands a skill toward a random top instructor and,
            // if it fully knows no instructor at all, tries an inform action on a random one; null
            // is returned either way.
            if (competeList.Count == 0)
            {
                if (list.Count != 0)
                    ExecuteExpandCompeteSkill(initiator, list[RandomGenerator.Next(list.Count)]);

                if (Repository.Game.InformationSystem.GetFullInformationLevelEntities<Instructor>(initiator).Count == 0)
                    ExecuteInformEffect(initiator, RootDB.GetRandomObject(Repository.GetList<Instructor>(null)) as Instructor);

                return null;
            }

            return competeList[RandomGenerator.Next(competeList.Count)];
        }

        private void ExecuteExpandCompeteSkill(Student initiator, Instructor instructor)
        {
            // Picks the compete skill with the lowest threshold Value.
            CompeteSkill competeSkill = FindLowestThresholdCompeteSkill(instructor);
            if (competeSkill != null)
                AIHelper.ExecuteExpandSkill(initiator, competeSkill.Skill);
        }

        private void ExecuteInformEffect(Character initiator, Instructor instructor)
        {
            if (instructor == null)
                return;

            // The cast requires a Student; GetAIInstructor, the caller here, passes one.
            List<PrerequisiteWrapperBase> availableOptions = Repository.Game.AISystem.GetAvailableAIOptions((Student)initiator);
            List<PrerequisiteWrapperBase> informActions = GetInformActions(initiator, availableOptions, instructor);
            if (informActions.Count > 0)
                AIHelper.ExecuteAction(initiator, RootDB.GetRandomObject(informActions) as PrerequisiteWrapperBase);
        }

        private static List<PrerequisiteWrapperBase> GetInformActions(Character initiator, List<PrerequisiteWrapperBase> actions, Instructor instructor)
        {
            var informActions = new List<PrerequisiteWrapperBase>();
            foreach (PrerequisiteWrapperBase item in actions)
            {
                if (IsInformAction(initiator, item.ActionEntity, instructor))
                    informActions.Add(item);
            }
            return informActions;
        }
        
        /// <summary>
        /// An action qualifies if any direct effect or any effect under one of its rolls qualifies;
        /// the search stops at the first hit.
        /// </summary>
        private static bool IsInformAction(Character initiator, ActionEntityBase action, Instructor instructor)
        {
            foreach (Effect effect in action.Effects)
            {
                if (IsInformEffect(initiator, effect, instructor))
                    return true;
            }

            foreach (RollEffectRelation rollEffectRelation in action.Rolls)
            {
                foreach (Effect effect in rollEffectRelation.Effects)
                {
                    if (IsInformEffect(initiator, effect, instructor))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The effect must both move toward a subject tied to the instructor and target the
        /// initiator itself.
        /// </summary>
        private static bool IsInformEffect(Character initiator, Effect actionEffect, Instructor instructor)
        {
            if (IsEffectSubjectContainsInstructor(actionEffect, instructor) && AIEffectMatchHelper.IsMatch(actionEffect, initiator.Guid, initiator))
                return true;

            return false;
        }

        /// <summary>
        /// Only TransportToDynamicSubject effects count. A subject starting with s_path_1 matches
        /// any instructor, while s_path_2 also needs this instructor's Guid somewhere in the path.
        /// </summary>
        private static bool IsEffectSubjectContainsInstructor(Effect effect, Instructor instructor)
        {
            if (effect.EffectType != EffectType.TransportToDynamicSubject)
                return false;
            var targetPath = new SelectionPath(effect.Subject);
            if (targetPath.StartsWith(s_path_1))
                return true;
            if (targetPath.StartsWith(s_path_2) && targetPath.Contains(instructor.Guid))
                return true;
            return false;
        }
        
        /// <summary>
        /// Player is checked first; any Character that is neither Player nor Student gets null,
        /// which makes ImpressInstructor fail.
        /// </summary>
        private CompeteSkill GetCompeteSkill(Character initiator, Instructor instructor)
        {
            if (instructor == null)
                return null;

            if (initiator is Player)
                return GetCompeteSkillForPlayer(instructor);

            if (initiator is Student)
                return GetCompeteSkillForAI(initiator, instructor);

            return null;
        }

        /// <summary>
        /// With full information the AI picks the skill it is best at; otherwise it tries one of
        /// its own skills at random, which yields null if the instructor does not compete in it.
        /// </summary>
        private CompeteSkill GetCompeteSkillForAI(Character initiator, Instructor instructor)
        {
            if (Repository.Game.InformationSystem.GetInformationLevel(initiator, instructor) == Objects.InformationLevel.Full)
                return FindBestCompeteSkill(initiator, instructor);

            Skill randomSkill = RootDB.GetRandomObject(Repository.Game.SkillSystem.GetSkills(initiator)) as Skill;
            return FindCompeteSkill(instructor, randomSkill);
        }

        /// <summary>
        /// Starting from int.MinValue accepts any level; ties keep the first skill found, and an
        /// instructor without compete skills gives null.
        /// </summary>
        private CompeteSkill FindBestCompeteSkill(AttributedActor initiator, Instructor instructor)
        {
            CompeteSkill competeSkill = null;
            int maxSkillLevel = int.MinValue;
            foreach (CompeteSkill item in instructor.CompeteSkills)
            {
                int skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(initiator, item.Skill);
                if (maxSkillLevel < skillLevel)
                {
                    maxSkillLevel = skillLevel;
                    competeSkill = item;
                }
            }
            return competeSkill;
        }

        private CompeteSkill FindLowestThresholdCompeteSkill(Instructor instructor)
        {
            CompeteSkill competeSkill = null;
            int minThreshold = int.MaxValue;
            // The strict comparison keeps the first of equal thresholds.
            foreach (CompeteSkill item in instructor.CompeteSkills)
            {
                if (minThreshold > item.Value)
                {
                    minThreshold = item.Value;
                    competeSkill = item;
                }
            }
            return competeSkill;
        }

        /// <summary>
        /// Reads the player from SystemObjects, not from the initiator. With full information a
        /// random compete skill is chosen rather than the best one.
        /// </summary>
        private CompeteSkill GetCompeteSkillForPlayer(Instructor instructor)
        {
            Character player = Repository.Game.SystemObjects.Player;
            if (Repository.Game.InformationSystem.GetInformationLevel(player, instructor) == Objects.InformationLevel.Full)
                return RootDB.GetRandomObject(instructor.CompeteSkills) as CompeteSkill;

            Skill randomSkill = RootDB.GetRandomObject(Repository.Game.SkillSystem.GetSkills(player)) as Skill;
            return FindCompeteSkill(instructor, randomSkill);
        }

        private CompeteSkill FindCompeteSkill(Instructor instructor, Skill skill)
        {
            foreach (CompeteSkill item in instructor.CompeteSkills)
            {
                // Returns the first compete skill whose Skill equals the given one under ==, or
                // null, including when skill is null and no entry holds null.
                if (item.Skill == skill)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Grants every merit not yet applied whose prerequisite passes. The check is made for
        /// DeusExMachina, not for the college, and each granted merit is also added to the caller's
        /// buffer.
        /// </summary>
        private void ApplyMerit(College college, ICollection<Merit> buffer)
        {
            foreach (PersistEntity persistEntity in Repository.GetList(typeof(Merit)))
            {
                if (persistEntity is Merit && !_appliedMerits.Contains((Merit)persistEntity))
                {
                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(Repository.Game.SystemObjects.DeusExMachina, ((Merit)persistEntity).Prerequisite))
                    {
                        buffer.Add((Merit)persistEntity);

                        // Only abilities the college lacks are kept, computed before
                        // college.Abilities is extended below, so every student receives the same
                        // set.
                        var newAbilities = ((Merit)persistEntity).Abilities.Except(college.Abilities).ToList();
                        foreach (Character character in college.Students)
                        {
                            // Each student gets its own saved condition tying the college to that
                            // character, passed along with the persistent abilities.
                            CollegeAbilityCondition abilityCondition = Repository.Game.RootDB.CreateAndSaveObject<CollegeAbilityCondition>();
                            abilityCondition.College = college;
                            abilityCondition.Character = character;
                            Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(character, abilityCondition, newAbilities);
                        }

                        AddValues(college.Abilities, Repository.Game.AbilitySystem.GetNonPersistentAbilities(newAbilities));

                        // The feedback names the University's legate as the instructor tied to the
                        // merit.
                        Instructor legate = Repository.FindObject<University>(null).Legate;
                        FeedbackRecord feedbackRecord = FeedbackRecordFactory.GetMeritFeedbackRecord(college, legate, newAbilities);
                        Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(feedbackRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Adds only Ability items not already present, so the target list gains no duplicates.
        /// </summary>
        private void AddValues(ICollection<Ability> targetList, IEnumerable<PersistEntity> additionalList)
        {
            foreach (PersistEntity item in additionalList)
            {
                if (item is Ability && !targetList.Contains((Ability)item))
                    targetList.Add((Ability)item);
            }
        }

        /// <summary>
        /// The best success chance over the instructor's compete skills; it is 0 without full
        /// information or with no compete skills.
        /// </summary>
        private int GetProbabilitySuccessChance(Character initiator, Instructor instructor)
        {
            int probabilitySuccessChance = 0;
            if (Repository.Game.InformationSystem.GetInformationLevel(initiator, instructor) != Objects.InformationLevel.Full)
                return probabilitySuccessChance;

            foreach (CompeteSkill competeSkill in instructor.CompeteSkills)
            {
                int competeSkillProbabilitySuccessChance = Repository.Game.RollSystem.GetProbabilitySuccessChance(initiator, competeSkill.Value, competeSkill.Skill);
                if (competeSkillProbabilitySuccessChance > probabilitySuccessChance)
                    probabilitySuccessChance = competeSkillProbabilitySuccessChance;
            }
            return probabilitySuccessChance;
        }

        /// <summary>
        /// The worst failure chance over the compete skills, with the same 0 cases as the success
        /// chance.
        /// </summary>
        private int GetProbabilityFailureChance(Character initiator, Instructor instructor)
        {
            int probabilityFailureChance = 0;
            if (Repository.Game.InformationSystem.GetInformationLevel(initiator, instructor) != Objects.InformationLevel.Full)
                return probabilityFailureChance;

            foreach (CompeteSkill competeSkill in instructor.CompeteSkills)
            {
                int competeSkillProbabilityFailureChance = Repository.Game.RollSystem.GetProbabilityFailureChance(initiator, competeSkill.Value, competeSkill.Skill);
                if (competeSkillProbabilityFailureChance > probabilityFailureChance)
                    probabilityFailureChance = competeSkillProbabilityFailureChance;
            }
            return probabilityFailureChance;
        }

        #endregion

        #region Nested Types

        [Serializable]
        private class CollegeMeritTotalComparer : IComparer<College>
        {
            /// <summary>
            /// Ascending by MeritTotal, read from the statistics on every comparison.
            /// </summary>
            public int Compare(College x, College y)
            {
                int pointsX = Repository.Game.StatisticSystem.GetEntityValue(x, StatisticKey.MeritTotal);
                int pointsY = Repository.Game.StatisticSystem.GetEntityValue(y, StatisticKey.MeritTotal);
                return pointsX.CompareTo(pointsY);
            }
        }
        #endregion
    }
}

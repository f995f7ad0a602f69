/*
 * Manages the skills held by game actors. Each held skill is an ActorSkill entry in the actor's
 * Skills statistic, and that ActorSkill's own statistic holds its level, step, minimum and
 * maximum. Most public operations come in pairs: the actor-and-skill overload looks up the
 * existing ActorSkill and forwards to the ActorSkill overload, which validates and changes the
 * values. Raising a leaf skill applies perks for each newly reached level and then recomputes the
 * leaf and its parent through UpdateSkill; perks already applied to an actor are remembered per
 * actor, so each runs once. That record and the magic-school list are written and read by the
 * stream methods in the same order, and a familiar's skill maximums follow its bond skill level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Storage;
using Telmero.Statistic;
using Telmero.Objects;
using Telmero.Wrappers;
using ContentModel;
using Storage = Telmero.Storage;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Holds only two pieces of state of its own, the applied-perk record and the magic-school
    /// list. All other skill data is read and written through StatisticSystem, so most methods
    /// first fetch an EntityStatistic for the actor or for the ActorSkill.
    /// </summary>
    public class SkillSystem : BaseSystem
    {
        /// <summary>
        /// Predicate passed to the private GetActorSkills; an entry is kept when it returns true,
        /// and passing null keeps every entry.
        /// </summary>
        public delegate bool FilterActorSkillsDelegate(ContentModel.ActorSkill actorSkill);

        /// <summary>
        /// Per actor, the SkillPerk objects whose effects ApplySkillPerk has already executed.
        /// ApplySkillPerk checks it so each perk runs at most once per actor, even when a level
        /// drops and is reached again. An actor's entry is created when its first perk is applied,
        /// is persisted by SaveToStream and is dropped by CleanoutObject.
        /// </summary>
        private Dictionary<ContentModel.AttributedActor, List<ContentModel.SkillPerk>> _skillPerks = new Dictionary<ContentModel.AttributedActor, List<ContentModel.SkillPerk>>();
        /// <summary>
        /// Parent skills treated as magic schools. Initialize fills the list from the root
        /// database, and LoadFromStream replaces it.
        /// </summary>
        private List<ContentModel.Skill> _magicSchoolSkills = new List<ContentModel.Skill>();

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy; GetBestSchools copies it before filtering so the
        /// stored list is left intact.
        /// </summary>
        public List<ContentModel.Skill> MagicSchoolSkills
        {
            get { return _magicSchoolSkills; }
        }

        #endregion

        #region BaseSystem overrides

        /// <summary>
        /// Only AttributedActor objects are handled and every other type is ignored. The actor's
        /// perk list is cleared and its key removed; Remove on a missing key does nothing, so
        /// actors with no record pass through.
        /// </summary>
        public override void CleanoutObject(object cleanoutObject)
        {
            if(cleanoutObject is ContentModel.AttributedActor)
            {
                if(_skillPerks.ContainsKey((ContentModel.AttributedActor)cleanoutObject))
                {
                    _skillPerks[(ContentModel.AttributedActor)cleanoutObject].Clear();
                }
                _skillPerks.Remove((ContentModel.AttributedActor)cleanoutObject);
            }
        }

        /// <summary>
        /// The write order, dictionary first and then the school list, must match the read order in
        /// LoadFromStream.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WriteDictionaryList<ContentModel.AttributedActor, ContentModel.SkillPerk>(_skillPerks, stream);
            PersistEntitySerializer.WritePersistEntityList(_magicSchoolSkills, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            // The dictionary is filled in place through the existing field, while the school-list
            // field is replaced by the newly read list.
            PersistEntitySerializer.ReadDictionaryList<ContentModel.AttributedActor, ContentModel.SkillPerk>(_skillPerks, stream);
            _magicSchoolSkills = PersistEntitySerializer.ReadPersistEntityList<ContentModel.Skill>(stream);
        }

        /// <summary>
        /// Scans every Skill in the root database and keeps parent skills whose Name equals one of
        /// eight fixed names; a leaf skill with one of those names is not taken. Matches are
        /// appended to whatever the list already holds.
        /// </summary>
        public override void Initialize()
        {
            foreach(ContentModel.Skill skill in Storage.Repository.Game.RootDB.GetList(typeof(ContentModel.Skill)))
            {
                if(skill.IsParent)
                {
                    if(skill.Name == "Artifice" || skill.Name == "Astrology" || skill.Name == "Gates" || skill.Name == "Glamour" || skill.Name == "Incantation" || skill.Name == "Mastery" || skill.Name == "Negation" || skill.Name == "Revision")
                    {
                        _magicSchoolSkills.Add(skill);
                    }
                }
            }
        }

        #endregion
        
        #region Familiar / Monster / Character

        /// <summary>
        /// Gives a familiar the bond skill and each of the bond's child skills, each created at
        /// level 0 with minimum 0 and maximum 1 and saved at once. Every actor skill is registered
        /// in the familiar's Skills statistic under its own new PermanentDurationCondition. With a
        /// non-null familiar, nothing is added only when the bond skill itself is null, because
        /// CreateActorSkill returns null just for a null actor or skill. No perks are applied here.
        /// </summary>
        public void InitializeFamiliar(ContentModel.Familiar familiar)
        {
            if(familiar == null)
            {
                return;
            }

            List<PersistEntity> skillList = new List<PersistEntity>();
            // The stored maximum of 1 is not what limits a familiar's level: ExpandLevel derives
            // the familiar's cap from the bond skill level plus one at the moment of raising.
            ContentModel.ActorSkill actorSkill = CreateActorSkill(familiar, Storage.Repository.Game.FamiliarSystem.Bond, 0, 0, 1);
            if(actorSkill != null)
            {
                skillList.Add(actorSkill);
                foreach(ContentModel.Skill skill in Storage.Repository.Game.FamiliarSystem.Bond.ChildSkills)
                {
                    actorSkill = CreateActorSkill(familiar, skill, 0, 0, 1);
                    if(actorSkill != null)
                    {
                        skillList.Add(actorSkill);
                    }
                }

                // Registration happens only after all actor skills have been created, so
                // GetActorSkill can't find any of these skills until this loop has run.
                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(familiar);
                foreach(PersistEntity skill in skillList)
                {
                    // Each registration gets its own freshly created and saved
                    // PermanentDurationCondition.
                    statistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), skill);
                }
            }
        }

        /// <summary>
        /// Builds a monster's actor skills from its configured Skills list and adds any missing
        /// parent at level 1. It then registers them all, applies perks for parent skills and
        /// recomputes the parents' levels. Actor skills are created unsaved and saved only when the
        /// list AddSkill accepts them as new, so merged duplicates are never stored.
        /// </summary>
        public void InitializeMonster(ContentModel.Monster monster)
        {
            if(monster == null)
            {
                return;
            }

            List<ContentModel.ActorSkill> actorSkillList = new List<ContentModel.ActorSkill>();
            for(int i = 0; i < monster.Skills.Count; i++)
            {
                // Parse skill set
                ContentModel.ActorSkill skillSet = Storage.Repository.Game.SkillSystem.CreateActorSkill(monster, monster.Skills[i].Skill, monster.Skills[i].Value);
                // AddSkill merges entries for the same Skill and keeps the higher level. For
                // example, entries at 2 and then 4 for one skill leave a single entry at 4, and
                // only the first created instance is saved.
                if(AddSkill(actorSkillList, skillSet))
                {
                    // Save new skill
                    Storage.Repository.Game.RootDB.SaveObject(skillSet);
                }

                // Add parent skill
                if(monster.Skills[i].Skill.Parent != null)
                {
                    // GetActorSkill searches the monster's Skills statistic, which this method
                    // fills only after the loop, so a parent shared by several children is usually
                    // not found here. The list AddSkill then merges the extra copies and keeps the
                    // higher level.
                    ContentModel.ActorSkill parentSkill = Storage.Repository.Game.SkillSystem.GetActorSkill(monster, monster.Skills[i].Skill.Parent);
                    if(parentSkill == null)
                    {
                        parentSkill = Storage.Repository.Game.SkillSystem.CreateActorSkill(monster, monster.Skills[i].Skill.Parent, 1);
                        if(AddSkill(actorSkillList, parentSkill))
                        {
                            // Save parent skill
                            Storage.Repository.Game.RootDB.SaveObject(parentSkill);
                        }
                    }
                }
            }

            // Update statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(monster);
            foreach(ContentModel.ActorSkill actorSkill in actorSkillList)
            {
                statistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), actorSkill);
            }

            // Apply perks
            for(int i = 0; i < actorSkillList.Count; i++)
            {
                ContentModel.ActorSkill actorSkill = actorSkillList[i];
                // Just parent skills
                if(actorSkill.Skill.IsParent)
                {
                    // Perks with magnitudes 0 through Level are applied for each parent skill.
                    // Already-recorded perks are skipped inside ApplySkillPerk.
                    for(int j = 0; j <= actorSkill.Level; j++)
                    {
                        // For a parent at level 3 this requests magnitudes 0, 1, 2 and 3, and
                        // ApplySkillPerk runs only the perks whose Magnitude equals each requested
                        // value.
                        ApplySkillPerk(actorSkill, j, null);
                    }
                }
            }

            // Update statistic
            for(int i = 0; i < actorSkillList.Count; i++)
            {
                ContentModel.ActorSkill actorSkill = actorSkillList[i];
                // Just parent skills
                if(actorSkill.Skill.IsParent)
                {
                    // UpdateSkill recomputes the parent's level from its children and applies
                    // perks only for levels above the level held before the call, so the
                    // magnitudes requested in the loop above are not requested again.
                    UpdateSkill(actorSkill, null);
                }
            }
        }

        /// <summary>
        /// Adds each configured skill through the public AddSkill with the DeusExMachina system
        /// object as initiator, so each leaf is created and raised to its configured value through
        /// ExpandLevel, and parents of listed leaves are created automatically. A parent listed
        /// before any of its children fails AddSkill's child check. Individual failures are not
        /// reported.
        /// </summary>
        public void InitializeCharacter(ContentModel.Character character)
        {
            if(character == null)
            {
                return;
            }

            // Add character skill
            for(int i = 0; i < character.Skills.Count; i++)
            {
                AddSkill(Storage.Repository.Game.SystemObjects.DeusExMachina, character, character.Skills[i].Skill, character.Skills[i].Value, null);
            }
        }

        /// <summary>
        /// Adds every child skill of the class's ClassSkill at level 0 and returns silently when
        /// the class, its ClassSkill or the character is null. A child the character already holds
        /// is left unchanged, because AddSkill fails when the existing level is at least the
        /// requested 0.
        /// </summary>
        public void InitializeClassSkill(ContentModel.Character character, ContentModel.Clazz clazz)
        {
            if(clazz == null)
            {
                return;
            }
            if(clazz.ClassSkill == null)
            {
                return;
            }
            if(character == null)
            {
                return;
            }

            foreach(ContentModel.Skill skill in clazz.ClassSkill.ChildSkills)
            {
                Storage.Repository.Game.SkillSystem.AddSkill(Storage.Repository.Game.SystemObjects.DeusExMachina, character, skill, 0, null);
            }
        }

        #endregion
        
        #region ExpandStep

        /// <summary>
        /// Adds training steps to a skill found by actor and skill. An actor lacking the skill
        /// fails, except a familiar whose GetTrainableSkills contains it; that list includes skills
        /// of the familiar's character that the character is fully informed about. Such a skill is
        /// created with its maximum set to the bond skill level, and it joins the familiar's Skills
        /// statistic only when stepping succeeds.
        /// </summary>
        public SystemExecutionResult ExpandStep(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int steps, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return ExpandStep(initiator, actorSkill, steps, perksEffectsWrapper);
            }

            // Check if actor is familiar and have this skill in trainable list
            if((actor is ContentModel.Familiar) && GetTrainableSkills((ContentModel.Familiar)actor).Contains(skill))
            {
                // Create and apply skill to familiar and manually process other subsystems
                int level = Storage.Repository.Game.FamiliarSystem.GetBondSkill((ContentModel.Familiar)actor).Level;
                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
                // The five-argument CreateActorSkill saves the new actor skill at once, so it
                // stays in the database even when ExpandStep fails and the skill is never
                // registered.
                actorSkill = CreateActorSkill(actor, skill, 0, 0, level);
                SystemExecutionResult result = ExpandStep(initiator, actorSkill, steps, perksEffectsWrapper);
                if(result.SuccessExecution)
                {
                    statistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), actorSkill);
                }

                return result;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Adds steps to a leaf skill and raises its level by one when the step count reaches the
        /// threshold from GetNextLevelStepNumber. Parent skills always fail, because their level is
        /// derived from their children. Negative steps are allowed, and the result is clamped at 0:
        /// step 2 with steps -5 stores 0.
        /// </summary>
        public SystemExecutionResult ExpandStep(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int steps, IPerksEffectsWrapper perksEffectsWrapper)
        {
            #region Validation

            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // If skill not modificable return
            if(!actorSkill.IsModifiable)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Check skill prerequisites
            if(!Storage.Repository.Game.PrerequisiteSystem.CheckPrerequisite(actorSkill.Actor, actorSkill.Skill.Prerequisite))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            #endregion

            // If skill is leaf
            if(!actorSkill.Skill.IsParent)
            {
                // Calculate new step number
                int newStepNumber = actorSkill.Step + steps;
                if(newStepNumber < 0)
                {
                    newStepNumber = 0;
                }

                // Get statistic
                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

                // Get maximum value
                int maxLevel = statistic.GetValue(StatisticKey.SkillLevelMaximum);

                // Get initial skill level
                int initLevel = actorSkill.Level;

                // A skill already at or above its maximum fails before the step value is written,
                // so no steps build up at the cap.
                if(initLevel >= maxLevel)
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                // Update step value
                statistic.SetValue(StatisticKey.SkillStep, newStepNumber);

                // Check if skill need to be elevated
                if(actorSkill.Step >= GetNextLevelStepNumber(actorSkill))
                {
                    // ExpandLevel also resets the step to 0 and applies the new level's perks.
                    // Only one level is gained per call, even when the steps pass several
                    // thresholds.
                    ExpandLevel(initiator, actorSkill, 1, perksEffectsWrapper);
                }

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        #endregion

        #region ExpandLevel

        /// <summary>
        /// Looks up the actor's existing ActorSkill and forwards to the ActorSkill overload; unlike
        /// ExpandStep, it never creates a missing skill.
        /// </summary>
        public SystemExecutionResult ExpandLevel(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return ExpandLevel(initiator, actorSkill, levels, perksEffectsWrapper);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Changes a leaf skill's level by levels, raising for positive and lowering for negative
        /// values, clamped to the minimum and maximum in the skill's statistic. On a raise the step
        /// is reset and perks are applied once per new level; the leaf and then its parent are
        /// refreshed through UpdateSkill. Zero levels changes no value but still runs both
        /// UpdateSkill calls.
        /// </summary>
        public SystemExecutionResult ExpandLevel(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels, IPerksEffectsWrapper perksEffectsWrapper)
        {
            #region Validation

            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // If skill not modificable return
            if(!actorSkill.IsModifiable)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Check skill prerequisites
            if(!Storage.Repository.Game.PrerequisiteSystem.CheckPrerequisite(actorSkill.Actor, actorSkill.Skill.Prerequisite))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            #endregion

            // If skill is leaf
            if(!actorSkill.Skill.IsParent)
            {
                // Get statistic
                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

                // Get minimum value
                int minLevel = statistic.GetValue(StatisticKey.SkillLevelMinimum);

                // Get maximum value
                int maxLevel = statistic.GetValue(StatisticKey.SkillLevelMaximum);
                if(actorSkill.Actor is ContentModel.Familiar)
                {
                    // A familiar's stored maximum is replaced by the bond skill level plus one,
                    // never above 10. With bond level 3 the cap is 4; with bond level 12 it is 10.
                    maxLevel = Storage.Repository.Game.FamiliarSystem.GetBondSkillLevel(actorSkill.Actor as ContentModel.Familiar) + 1;
                    if(maxLevel > 10)
                    {
                        maxLevel = 10;
                    }
                }

                // Get initial skill level
                int initLevel = actorSkill.Level;
                // Get calculated skill level
                int calculatedLevel = actorSkill.Level + levels;

                // Expand
                if(levels > 0)
                {
                    // Raising from a level at or above the cap fails with
                    // AlreadyMaximumLevelFailure rather than the default failure. A raise that
                    // would overshoot is cut to the cap: level 3 plus 5 with cap 6 gives 6.
                    if(initLevel >= maxLevel)
                    {
                        return SystemExecutionResult.AlreadyMaximumLevelFailure;
                    }
                    if(calculatedLevel > maxLevel)
                    {
                        calculatedLevel = maxLevel;
                    }
                }

                // Restricting
                else if(levels < 0)
                {
                    // Lowering from the minimum or below fails, and an undershoot stops at the
                    // minimum: level 4 minus 6 with minimum 1 gives 1.
                    if(initLevel <= minLevel)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }
                    if(calculatedLevel < minLevel)
                    {
                        calculatedLevel = minLevel;
                    }
                }

                // Update level
                if(calculatedLevel != initLevel)
                {
                    // The level is written without an ExistenceCondition here, unlike
                    // IncreaseLevel and SetLevel, which tie their changes to a condition.
                    statistic.SetValue(StatisticKey.SkillLevel, calculatedLevel);
                }

                #region New perks

                // If level restricted
                if(calculatedLevel < initLevel)
                {
                    // After a drop, the current step is compared with GetNextLevelStepNumber; when
                    // it is already reached, this same method raises the skill by one level.
                    if(actorSkill.Step >= GetNextLevelStepNumber(actorSkill))
                    {
                        ExpandLevel(initiator, actorSkill, 1, perksEffectsWrapper);
                    }
                }

                // If level expanded
                else if(calculatedLevel > initLevel)
                {
                    // Reset step number
                    statistic.SetValue(StatisticKey.SkillStep, 0);

                    // Add perks
                    for(int i = initLevel + 1; i <= calculatedLevel; i++)
                    {
                        // Perks are requested for each level from just above the old level up to
                        // the new one: a raise from 2 to 5 requests magnitudes 3, 4 and 5, never
                        // the starting level.
                        ApplySkillPerk(actorSkill, i, perksEffectsWrapper);
                    }
                }

                #endregion

                #region Update skill

                // The leaf is refreshed first and its parent afterwards, so the parent is
                // recomputed once the leaf has its new level.
                UpdateSkill(actorSkill, perksEffectsWrapper);

                // Check if there is a parent skill and update it also
                ContentModel.ActorSkill parentActorSkill = GetParentActorSkill(actorSkill);
                if(parentActorSkill != null)
                {
                    UpdateSkill(parentActorSkill, perksEffectsWrapper);
                }

                #endregion

                return SystemExecutionResult.Success;
            }

            return SystemExecutionResult.DefaultFailure;
        }

        #endregion

        #region ExpandMinimumLevel

        /// <summary>
        /// Looks up the existing actor skill and forwards; an actor that lacks the skill fails.
        /// </summary>
        public SystemExecutionResult ExpandMinimum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return ExpandMinimum(initiator, actorSkill, levels);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Moves the skill's minimum by levels and writes it without a condition. A raise is cut to
        /// the maximum (minimum 2, maximum 5 and levels 4 give 5) and fails only when the minimum
        /// already exceeds the maximum. A decrease is written as given. The current level is not
        /// adjusted, and neither IsModifiable nor prerequisites are checked.
        /// </summary>
        public SystemExecutionResult ExpandMinimum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get maximum value
            int maxLevel = statistic.GetValue(StatisticKey.SkillLevelMaximum);

            // Get calculated minimum level
            int calculatedLevel = actorSkill.LevelMinimum + levels;

            // Expand
            if(levels > 0)
            {
                if(actorSkill.LevelMinimum > maxLevel)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if((actorSkill.LevelMinimum + levels) > maxLevel)
                {
                    calculatedLevel = maxLevel;
                }
            }

            // Update statistic
            statistic.SetValue(StatisticKey.SkillLevelMinimum, calculatedLevel);

            return SystemExecutionResult.Success;
        }

        #endregion

        #region ExpandMaximumLevel

        public SystemExecutionResult ExpandMaximum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return ExpandMaximum(initiator, actorSkill, levels);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Moves the maximum by levels and writes it without a condition. Skills whose parent is
        /// the familiar bond skill are refused, since their maximum follows the bond level. A
        /// decrease is cut at the minimum (maximum 6, minimum 2 and levels -10 give 2), and a raise
        /// is written as given.
        /// </summary>
        public SystemExecutionResult ExpandMaximum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block familiar bond skill
            if(actorSkill.Actor is ContentModel.Familiar && actorSkill.Skill.Parent != null && actorSkill.Skill.Parent == Storage.Repository.Game.FamiliarSystem.Bond)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get minimum value
            int minLevel = statistic.GetValue(StatisticKey.SkillLevelMinimum);

            // Get calculated maximum level
            int calculatedLevel = actorSkill.LevelMaximum + levels;

            // Restrict
            if(levels < 0)
            {
                if(actorSkill.LevelMaximum < minLevel)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if(calculatedLevel < minLevel)
                {
                    calculatedLevel = minLevel;
                }
            }

            // Update statistic
            statistic.SetValue(StatisticKey.SkillLevelMaximum, calculatedLevel);

            // If it is familiar bond skill
            if(actorSkill.Actor is ContentModel.Familiar && actorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond)
            {
                // Increate skills till max level
                foreach(ContentModel.ActorSkill childActorSkill in GetChildActorSkills(actorSkill))
                {
                    // Each child's maximum becomes the bond's LevelMaximum plus one, capped at 10:
                    // a bond maximum of 4 gives 5, and a bond maximum of 10 or more gives 10.
                    int tempLevel = actorSkill.LevelMaximum < 10 ? (actorSkill.LevelMaximum + 1) : 10;
                    EntityStatistic childStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(childActorSkill);
                    childStatistic.SetValue(StatisticKey.SkillLevelMaximum, tempLevel);
                }
            }

            return SystemExecutionResult.Success;
        }

        #endregion

        #region IncreaseLevel

        public SystemExecutionResult IncreaseLevel(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels, ExistenceCondition condition, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return IncreaseLevel(initiator, actorSkill, levels, condition, perksEffectsWrapper);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Changes the level through ChangeValue tied to the given ExistenceCondition instead of
        /// writing a plain value. Unlike ExpandLevel, it does no clamping, applies no perks and
        /// checks no prerequisite. Parent skills are accepted only when the information check below
        /// passes. Afterwards IncreaseParentSkill brings the skill itself, if it is a parent, and
        /// then its parent in line with their computed levels.
        /// </summary>
        public SystemExecutionResult IncreaseLevel(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels, ExistenceCondition condition, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // If skill not modificable return
            if(!actorSkill.IsModifiable)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // If this is parent skill, check if there at least one child skill learned full
            if(actorSkill.Skill.IsParent)
            {
                // The check needs at least one child actor skill. A child held by a Character
                // counts only at InformationLevel.Full, while the first child of any other actor
                // is enough. With no child actor skills the call fails.
                bool isEnoughInformation = false;
                foreach(ContentModel.ActorSkill childActorSkill in GetChildActorSkills(actorSkill))
                {
                    if(childActorSkill.Actor is ContentModel.Character)
                    {
                        if(Storage.Repository.Game.InformationSystem.GetInformationLevel((ContentModel.Character)childActorSkill.Actor, childActorSkill.Skill) != InformationLevel.Full)
                        {
                            continue;
                        }
                        isEnoughInformation = true;
                        break;
                    }
                    isEnoughInformation = true;
                    break;
                }
                if(!isEnoughInformation)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
            }

            // Change statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            statistic.ChangeValue(StatisticKey.SkillLevel, condition, levels);

            // Increase parent skills
            IncreaseParentSkill(actorSkill, condition);

            // Check if there is a parent skill and update it also if initialized
            ContentModel.ActorSkill parentActorSkill = GetParentActorSkill(actorSkill);
            if(parentActorSkill != null)
            {
                IncreaseParentSkill(parentActorSkill, condition);
            }
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Brings a parent skill's statistic level in line with the level from GetUpdatedLevel by
        /// adding the difference through ChangeValue under the condition; a leaf returns at once.
        /// An int.MaxValue result is treated as no result and skips everything, including the final
        /// Update. The difference is measured from the statistic's current value: computed 5
        /// against 3 adds 2, and computed 2 against 3 adds -1.
        /// </summary>
        private void IncreaseParentSkill(ContentModel.ActorSkill actorSkill, ExistenceCondition condition)
        {
            // Check if it is parent skill
            if(!actorSkill.Skill.IsParent)
            {
                return;
            }

            // Get initial level
            int initLevel = actorSkill.Level;

            // Get calculated level
            int calculatedLevel = actorSkill.GetUpdatedLevel();
            if(calculatedLevel == int.MaxValue)
            {
                return;
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // If levels not equal
            if(initLevel != calculatedLevel)
            {
                int lvls = 0;
                int currentLevel = statistic.GetValue(StatisticKey.SkillLevel);

                if(currentLevel < calculatedLevel)
                {
                    lvls = calculatedLevel - currentLevel;
                }
                else
                {
                    lvls = calculatedLevel - currentLevel;
                }

                statistic.ChangeValue(StatisticKey.SkillLevel, condition, lvls);
            }

            // If it is familiar bond skill
            if(actorSkill.Actor is ContentModel.Familiar && actorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond)
            {
                // Increate skills max value
                foreach(ContentModel.ActorSkill childActorSkill in GetActorSkills(actorSkill.Actor))
                {
                    if(childActorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond && childActorSkill.Skill.Parent == Storage.Repository.Game.FamiliarSystem.Bond)
                    {
                        continue;
                    }
                    // Each targeted skill's maximum moves to the computed bond level plus one,
                    // added as a difference under the same condition: bond level 4 with a current
                    // maximum of 3 adds 2.
                    int maxlvl = calculatedLevel + 1;
                    EntityStatistic childStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(childActorSkill);
                    childStatistic.ChangeValue(StatisticKey.SkillLevelMaximum, condition, maxlvl - childStatistic.GetValue(StatisticKey.SkillLevelMaximum));
                }
            }

            // Runs only when GetUpdatedLevel returned a usable level, after the level and any
            // child maximums have changed.
            statistic.Update();
        }

        #endregion

        #region IncreaseMinimumLevel

        public SystemExecutionResult IncreaseMinimum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels, ExistenceCondition condition)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return IncreaseMinimum(initiator, actorSkill, levels, condition);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Adds to the minimum through ChangeValue under the condition. A raise stops at the
        /// maximum: minimum 1, maximum 4 and levels 5 give a change of 3. A raise fails only when
        /// the maximum is already below the minimum, and a decrease is applied as given.
        /// </summary>
        public SystemExecutionResult IncreaseMinimum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels, ExistenceCondition condition)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get minimum initial and maximum values
            int initMin = statistic.GetValue(StatisticKey.SkillLevelMinimum);
            int maxLevel = statistic.GetValue(StatisticKey.SkillLevelMaximum);

            // Get calculated minimum level
            int calculatedLevel = initMin + levels;

            // Expand
            if(levels > 0)
            {
                if(maxLevel < initMin)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if((initMin + levels) > maxLevel)
                {
                    calculatedLevel = maxLevel;
                }
            }

            statistic.ChangeValue(StatisticKey.SkillLevelMinimum, condition, calculatedLevel - initMin);

            return SystemExecutionResult.Success;
        }

        #endregion

        #region IncreaseMaximumLevel

        public SystemExecutionResult IncreaseMaximum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int levels, ExistenceCondition condition)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return IncreaseMaximum(initiator, actorSkill, levels, condition);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Adds to the maximum through ChangeValue under the condition. A decrease stops at the
        /// minimum: maximum 6, minimum 2 and levels -7 give a change of -4. A decrease fails only
        /// when the maximum is already below the minimum, and a raise is applied as given.
        /// </summary>
        public SystemExecutionResult IncreaseMaximum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels, ExistenceCondition condition)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get minimum initial and maximum values
            int initMax = statistic.GetValue(StatisticKey.SkillLevelMaximum);
            int minLevel = statistic.GetValue(StatisticKey.SkillLevelMinimum);

            // Get calculated maximum level
            int calculatedLevel = initMax + levels;

            // Restrict
            if(levels < 0)
            {
                if(initMax < minLevel)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                if((initMax + levels) < minLevel)
                {
                    calculatedLevel = minLevel;
                }
            }

            statistic.ChangeValue(StatisticKey.SkillLevelMaximum, condition, calculatedLevel - initMax);

            return SystemExecutionResult.Success;
        }

        #endregion

        #region SetLevel

        /// <summary>
        /// Sets a level under a condition and, unlike the other actor-and-skill overloads, creates
        /// the actor skill when it is missing. The new skill is non-modifiable, so ExpandStep,
        /// ExpandLevel and IncreaseLevel refuse it. The condition's Finalizer is replaced by a
        /// SetSkillStatisticFinalizer pointing at the skill. On success the skill joins the actor's
        /// Skills statistic under that condition, and a Character also has its information level
        /// set under it; the condition must be non-null on this path.
        /// </summary>
        public SystemExecutionResult SetLevel(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, ExistenceCondition condition, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return SetLevel(initiator, actorSkill, level, condition, perksEffectsWrapper);
            }

            // Check if skill not initialized, also create and initialize
            actorSkill = CreateActorSkill(actor, skill, false);
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            SetSkillStatisticFinalizer skillStateFin = Storage.Repository.Game.RootDB.CreateAndSaveObject<SetSkillStatisticFinalizer>();
            skillStateFin.ActorSkill = actorSkill;
            condition.Finalizer = skillStateFin;

            SystemExecutionResult result = SetLevel(initiator, actorSkill, level, condition, perksEffectsWrapper);
            if(result.SuccessExecution)
            {
                if(actor is ContentModel.Character)
                {
                    Storage.Repository.Game.InformationSystem.SetInformationLevel(actor as ContentModel.Character, skill, condition);
                }

                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
                statistic.AddValue(StatisticKey.Skills, condition, actorSkill);

                return SystemExecutionResult.Success;
            }
            return result;
        }

        /// <summary>
        /// Writes the level with SetValue under the condition, with no check against the skill's
        /// minimum or maximum and no IsModifiable or prerequisite check. IncreaseParentSkill then
        /// recomputes the skill itself if it is a parent, and then its parent.
        /// </summary>
        public SystemExecutionResult SetLevel(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int level, ExistenceCondition condition, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            statistic.SetValue(StatisticKey.SkillLevel, condition, level);
            
            // Increase parent skills
            IncreaseParentSkill(actorSkill, condition);

            // Check if there is a parent skill and update it also if initialized
            ContentModel.ActorSkill parentActorSkill = GetParentActorSkill(actorSkill);
            if(parentActorSkill != null)
            {
                IncreaseParentSkill(parentActorSkill, condition);
            }

            return SystemExecutionResult.Success;
        }

        #endregion

        #region SetMinimumLevel

        public SystemExecutionResult SetMinimum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, ExistenceCondition condition)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return SetMinimum(initiator, actorSkill, level, condition);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Sets the minimum under the condition and refuses a value above the current maximum; an
        /// equal value is allowed, so maximum 5 accepts 5 and rejects 6. The current level is not
        /// touched.
        /// </summary>
        public SystemExecutionResult SetMinimum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int level, ExistenceCondition condition)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get maximum value
            int maxLevel = statistic.GetValue(StatisticKey.SkillLevelMaximum);

            // Check if maximum is more than new set level
            if(level > maxLevel)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            statistic.SetValue(StatisticKey.SkillLevelMinimum, condition, level);
            return SystemExecutionResult.Success;
        }

        #endregion

        #region SetMaximumLevel

        public SystemExecutionResult SetMaximum(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, ExistenceCondition condition)
        {
            if(actor == null || skill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                return SetMaximum(initiator, actorSkill, level, condition);
            }

            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Sets the maximum under the condition and refuses a value below the current minimum, so
        /// minimum 2 accepts 2 and rejects 1.
        /// </summary>
        public SystemExecutionResult SetMaximum(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int level, ExistenceCondition condition)
        {
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actorSkill.Actor == Storage.Repository.Game.SystemObjects.Player && actorSkill.Skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Get statistic
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            // Get minimum value
            int minLevel = statistic.GetValue(StatisticKey.SkillLevelMinimum);

            // Check if minimum more than new maximum value
            if(level < minLevel)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            statistic.SetValue(StatisticKey.SkillLevelMaximum, condition, level);
            return SystemExecutionResult.Success;
        }

        #endregion

        #region Try add and forget skill

        /// <summary>
        /// Gives an actor a skill at a given level, or raises an existing leaf to it. An existing
        /// skill fails when it is a parent or already at or above that level; otherwise it is made
        /// modifiable, added to the Skills statistic again and raised by the difference through
        /// ExpandLevel. A new parent needs at least one child already held. A new skill gets the
        /// defaults (level 0, minimum 0, maximum 10, modifiable, saved), and a leaf is then raised
        /// by level.
        /// </summary>
        public SystemExecutionResult AddSkill(PersistEntity initiator, ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, IPerksEffectsWrapper perksEffectsWrapper)
        {
            if(skill == null || actor == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // Block AI skill change for player
            if(actor == Storage.Repository.Game.SystemObjects.Player && skill.Name.StartsWith("AI_"))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            if(actorSkill != null)
            {
                if(actorSkill.Level >= level || actorSkill.Skill.IsParent)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                // Setting the modifiable flag lets the ExpandLevel call below change a skill that
                // SetLevel created as non-modifiable.
                actorSkill.IsModifiable = true;
                EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
                statistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), actorSkill);
                SystemExecutionResult result = SystemExecutionResult.Success;
                if(!skill.IsParent)
                    result = ExpandLevel(initiator, actorSkill, level - actorSkill.Level, perksEffectsWrapper);
                // An AI_ skill is taken out of the Skills statistic only after ExpandLevel has
                // run, so its level change and perks still take effect.
                if(actorSkill.Skill.Name.StartsWith("AI_"))
                {
                    statistic.RemoveValue(StatisticKey.Skills, actorSkill);
                }
                return result;
            }

            // Check if skill parent and at least there is one child skill added
            if(skill.IsParent && GetChildActorSkills(actor, skill).Count == 0)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            actorSkill = CreateActorSkill(actor, skill);
            if(actorSkill == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            EntityStatistic actorStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
            actorStatistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), actorSkill);
            if(!skill.IsParent)
            {
                // A request for level 3 on a new leaf raises it from 0 to 3 if the maximum allows,
                // applying perks of magnitudes 1, 2 and 3. The result of ExpandLevel does not
                // change what this method returns.
                ExpandLevel(initiator, actorSkill, level - actorSkill.Level, perksEffectsWrapper);
            }

            // Process AI skills
            if(actorSkill.Skill.Name.StartsWith("AI_"))
            {
                actorStatistic.RemoveValue(StatisticKey.Skills, actorSkill);
            }
            // A missing parent is created with the defaults and registered, unless the parent's
            // name begins with AI_. GetParentActorSkill searches the Skills statistic, so a parent
            // that is already held is not added again.
            if(skill.Parent != null && GetParentActorSkill(actorSkill) == null)
            {
                // AI parent skill, skip it
                if(skill.Parent.Name.StartsWith("AI_"))
                {
                    return SystemExecutionResult.Success;
                }
                ContentModel.ActorSkill parentActorSkill = CreateActorSkill(actor, skill.Parent);
                actorStatistic.AddValue(StatisticKey.Skills, Storage.Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), parentActorSkill);
            }
            return SystemExecutionResult.Success;
        }

        #endregion

        /// <summary>
        /// Returns the class skills of the studied classes that share the lowest level, keeping
        /// every tie: levels 3, 1 and 1 return the last two. A skill the character does not hold
        /// counts as level 0 through GetActorSkillLevel. With no studied class that has a
        /// ClassSkill the list is empty, and a ClassSkill shared by two studied classes is checked
        /// twice and can appear twice.
        /// </summary>
        public IList<ContentModel.Skill> GetLowestClassSkills(ContentModel.Character character)
        {
            List<ContentModel.Skill> returnList = new List<ContentModel.Skill>();
            List<ContentModel.Skill> classSkills = new List<ContentModel.Skill>();
            foreach(ContentModel.Clazz clazz in character.StudyClasses)
            {
                if(clazz.ClassSkill != null)
                {
                    classSkills.Add(clazz.ClassSkill);
                }
            }

            int minLevel = int.MaxValue;
            foreach(ContentModel.Skill skill in classSkills)
            {
                int skillLevel = Storage.Repository.Game.SkillSystem.GetActorSkillLevel(character, skill);
                // minLevel starts at int.MaxValue, so the first skill always opens the list. A
                // lower level empties the list, and the equality test that follows then adds that
                // skill.
                if(skillLevel < minLevel)
                {
                    minLevel = skillLevel;
                    returnList.Clear();
                }

                if(skillLevel == minLevel)
                {
                    returnList.Add(skill);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Gets the best magic schools of the character
        /// </summary>
        public IList<ContentModel.Skill> GetBestSchools(ContentModel.AttributedActor initiator)
        {
            // Schools the actor does not hold are removed first, so an actor with none gets an
            // empty list. Among the held schools, every one at the highest level is returned:
            // levels 2, 5 and 5 return the two at 5.
            List<ContentModel.Skill> returnList = new List<ContentModel.Skill>();

            // Collect all schools which known by the character
            List<ContentModel.Skill> tempSchoolSkillList = new List<ContentModel.Skill>(MagicSchoolSkills);
            // Walks backward so that RemoveAt does not shift entries still to be visited, and
            // works on a copy so MagicSchoolSkills itself stays intact.
            for(int i = tempSchoolSkillList.Count - 1; i >= 0; i--)
            {
                if(Storage.Repository.Game.SkillSystem.GetActorSkill(initiator, tempSchoolSkillList[i]) == null)
                {
                    tempSchoolSkillList.RemoveAt(i);
                }
            }

            // Select best schools with max level
            int maxLevel = int.MinValue;
            foreach(ContentModel.Skill skill in tempSchoolSkillList)
            {
                int skillLevel = Storage.Repository.Game.SkillSystem.GetActorSkillLevel(initiator, skill);
                // maxLevel starts at int.MinValue, so the first held school always opens the list.
                // School levels come from GetActorSkillLevel, which gives a parent its derived
                // level plus the helper's variation.
                if(skillLevel > maxLevel)
                {
                    maxLevel = skillLevel;
                    returnList.Clear();
                }

                if(skillLevel == maxLevel)
                {
                    returnList.Add(skill);
                }
            }

            return returnList;
        }

        #region GetSkill / GetSkills

        /// <summary>
        /// Returns skills without levels, in statistic order; for a Character, GetActorSkills
        /// already leaves out the bond skill and its leaf children.
        /// </summary>
        public List<ContentModel.Skill> GetSkills(ContentModel.AttributedActor actor)
        {
            return GetSkillsFromActorSkills(GetActorSkills(actor));
        }

        public List<ContentModel.Skill> GetTrainableSkills(ContentModel.Familiar familiar)
        {
            return GetSkillsFromActorSkills(GetTrainableActorSkills(familiar));
        }

        #endregion

        #region GetResearchActorSkills / GetResearchActorSkills

        /// <summary>
        /// Keeps the actor's research skills; the second overload further requires the given skill
        /// in each one's AssociatedSkills.
        /// </summary>
        public List<ContentModel.ActorSkill> GetResearchActorSkills(ContentModel.AttributedActor actor)
        {
            return GetActorSkills(actor, (ContentModel.ActorSkill actorSkill) =>
            {
                return actorSkill.Skill.IsResearch;
            });
        }

        public List<ContentModel.ActorSkill> GetResearchActorSkills(ContentModel.AttributedActor actor, ContentModel.Skill associatedSkill)
        {
            return GetActorSkills(actor, (ContentModel.ActorSkill actorSkill) =>
            {
                return actorSkill.Skill.IsResearch && actorSkill.Skill.AssociatedSkills.Contains(associatedSkill);
            });
        }

        #endregion

        #region GetTrainableActorSkills

        /// <summary>
        /// Combines the familiar's own actor skills with those of its Character that the character
        /// is fully informed about. AddActorSkillToList skips any entry whose Skill is already
        /// listed, so the familiar's own entry wins over the character's. The character's bond
        /// skills never appear, since GetActorSkills excludes them for a Character.
        /// </summary>
        public List<ContentModel.ActorSkill> GetTrainableActorSkills(ContentModel.Familiar familiar)
        {
            List<ContentModel.ActorSkill> newList = GetActorSkills(familiar);
            foreach(ContentModel.ActorSkill actorSkill in GetSkillsWhichInformedAbout(familiar.Character))
            {
                AddActorSkillToList(newList, actorSkill);
            }

            return newList;
        }

        #endregion

        #region GetActorSkill / GetActorSkills / GetParentActorSkill / GetChildActorSkills

        public List<ContentModel.ActorSkill> GetActorSkills(ContentModel.AttributedActor actor)
        {
            return GetActorSkills(actor, (FilterActorSkillsDelegate)null);
        }

        /// <summary>
        /// Searches the actor's Skills statistic linearly and returns the first entry whose Skill
        /// is the same object. Each entry is cast straight to ActorSkill, so the statistic must
        /// hold only ActorSkill values. Unlike the list methods, this lookup does not hide bond
        /// skills on a Character.
        /// </summary>
        public ContentModel.ActorSkill GetActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            if(actor == null || skill == null)
            {
                return null;
            }
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
            List<PersistEntity> skillEntities = statistic.GetValues(StatisticKey.Skills);
            for(int i = 0; i < skillEntities.Count; i++)
            {
                if(((ContentModel.ActorSkill)skillEntities[i]).Skill == skill)
                {
                    return (ContentModel.ActorSkill)skillEntities[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the skill has no parent or the actor does not hold the parent.
        /// </summary>
        public ContentModel.ActorSkill GetParentActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            if(skill.Parent != null)
            {
                return GetActorSkill(actor, skill.Parent);
            }
            return null;
        }

        public ContentModel.ActorSkill GetParentActorSkill(ContentModel.ActorSkill actorSkill)
        {
            return GetParentActorSkill(actorSkill.Actor, actorSkill.Skill);
        }

        /// <summary>
        /// Children are matched by their Parent reference, so only the children the actor actually
        /// holds are returned.
        /// </summary>
        public List<ContentModel.ActorSkill> GetChildActorSkills(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            return GetActorSkills(actor, (ContentModel.ActorSkill actorSkill) =>
            {
                return actorSkill.Skill.Parent != null && actorSkill.Skill.Parent == skill;
            });
        }

        /// <summary>
        /// A null actor skill gives an empty list rather than null, so callers can loop over the
        /// result directly.
        /// </summary>
        public List<ContentModel.ActorSkill> GetChildActorSkills(ContentModel.ActorSkill actorSkill)
        {
            if(actorSkill == null)
            {
                return new List<ContentModel.ActorSkill>();
            }
            return GetChildActorSkills(actorSkill.Actor, actorSkill.Skill);
        }

        /// <summary>
        /// Collects the ActorSkill values of the entity's Skills statistic, skipping other value
        /// types, and keeps those the filter accepts, or all of them when the filter is null. For a
        /// Character it also drops the familiar bond skill and every leaf whose parent is the bond
        /// skill, whatever filter is used. The result follows statistic order.
        /// </summary>
        private List<ContentModel.ActorSkill> GetActorSkills(ContentModel.PersistEntity actor, FilterActorSkillsDelegate filterDelegate)
        {
            List<ContentModel.ActorSkill> returnList = new List<ContentModel.ActorSkill>();

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor);
            List<PersistEntity> skillEntityList = statistic.GetValues(StatisticKey.Skills);
            for(int i = 0; i < skillEntityList.Count; i++)
            {
                ContentModel.ActorSkill actorSkill = skillEntityList[i] as ContentModel.ActorSkill;
                if(actorSkill != null)
                {
                    if(filterDelegate == null)
                    {
                        if(actor is ContentModel.Character && ((actorSkill.Skill.IsParent && actorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond) || (!actorSkill.Skill.IsParent && actorSkill.Skill.Parent == Storage.Repository.Game.FamiliarSystem.Bond)))
                        {
                            continue;
                        }
                        returnList.Add(actorSkill);
                    }
                    else
                    {
                        if(filterDelegate(actorSkill))
                        {
                            if(actor is ContentModel.Character && ((actorSkill.Skill.IsParent && actorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond) || (!actorSkill.Skill.IsParent && actorSkill.Skill.Parent == Storage.Repository.Game.FamiliarSystem.Bond)))
                            {
                                continue;
                            }
                            returnList.Add(actorSkill);
                        }
                    }
                }
            }

            return returnList;
        }

        #endregion

        #region GetLevel / GetStep

        public int GetActorSkillLevel(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            return GetActorSkillLevel(actorSkill);
        }

        /// <summary>
        /// A null actor skill gives 0. A parent's level is derived from its children plus
        /// SkillSystemHelper's variation rather than read from SkillLevel, while a leaf's level is
        /// its SkillLevel statistic value.
        /// </summary>
        public int GetActorSkillLevel(ContentModel.ActorSkill actorSkill)
        {
            if(actorSkill == null)
            {
                return 0;
            }

            if(actorSkill.Skill.IsParent)
            {
                return GetParentActorSkillLevel(actorSkill);
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            return statistic.GetValue(StatisticKey.SkillLevel);
        }

        /// <summary>
        /// A new helper is created on each call. A calculated parent level of 4 with a variation of
        /// -1 returns 3.
        /// </summary>
        private int GetParentActorSkillLevel(ContentModel.ActorSkill actorSkill)
        {
            int level = actorSkill.CalculateParentLevel();

            SkillSystemHelper skillSystemHelper = new SkillSystemHelper();
            
            level += skillSystemHelper.GetVaryLevel(actorSkill);

            return level;
        }

        /// <summary>
        /// Unlike GetActorSkillLevel, this reads the statistic's base value and treats parents and
        /// leaves alike.
        /// </summary>
        public int GetActorSkillBaseLevel(ContentModel.ActorSkill actorSkill)
        {
            if(actorSkill == null)
            {
                return 0;
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            return statistic.GetBaseValue(StatisticKey.SkillLevel);
        }

        public int GetActorSkillStep(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            return GetActorSkillStep(actorSkill);
        }

        /// <summary>
        /// A null actor skill gives 0, so callers can't tell a missing skill from one at step 0.
        /// </summary>
        public int GetActorSkillStep(ContentModel.ActorSkill actorSkill)
        {
            if(actorSkill == null)
            {
                return 0;
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            return statistic.GetValue(StatisticKey.SkillStep);
        }

        public int GetActorSkillMaximum(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            ContentModel.ActorSkill actorSkill = GetActorSkill(actor, skill);
            return GetActorSkillMaximum(actorSkill);
        }

        /// <summary>
        /// A null actor skill gives 0; otherwise the value is the SkillLevelMaximum statistic
        /// rather than the LevelMaximum property.
        /// </summary>
        public int GetActorSkillMaximum(ContentModel.ActorSkill actorSkill)
        {
            if(actorSkill == null)
            {
                return 0;
            }

            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            return statistic.GetValue(StatisticKey.SkillLevelMaximum);
        }

        #endregion

        /// <summary>
        /// Runs, through DeusExMachinaSystem, the effect of each of the skill's perks whose
        /// Magnitude equals skillLevel, skipping null perks and perks already recorded for this
        /// actor. Perks that ran are then recorded in _skillPerks, so a perk runs once per actor
        /// even when its level is reached again or two skills share it. A level with no matching
        /// perk changes nothing.
        /// </summary>
        public void ApplySkillPerk(ContentModel.ActorSkill actorSkill, int skillLevel, IPerksEffectsWrapper perksEffectsWrapper)
        {
            List<ContentModel.SkillPerk> appliedPerkList = new List<ContentModel.SkillPerk>();
            foreach(ContentModel.SkillPerk skillPerk in actorSkill.Skill.SkillPerks)
            {
                if(skillPerk != null && skillPerk.Magnitude == skillLevel)
                {
                    // Perks are collected first and recorded afterwards, so a perk listed twice in
                    // SkillPerks runs twice within one call, and the Contains check below still
                    // records it only once.
                    if(!_skillPerks.ContainsKey(actorSkill.Actor) || (_skillPerks.ContainsKey(actorSkill.Actor) && !_skillPerks[actorSkill.Actor].Contains(skillPerk)))
                    {
                        Storage.Repository.Game.DeusExMachinaSystem.ExecutePerkEffect(actorSkill.Actor, skillPerk.Effect, perksEffectsWrapper);
                        appliedPerkList.Add(skillPerk);
                    }
                }
            }

            // Mark this perks as applied for this actor
            if(appliedPerkList.Count > 0)
            {
                if(!_skillPerks.ContainsKey(actorSkill.Actor))
                {
                    _skillPerks[actorSkill.Actor] = new List<ContentModel.SkillPerk>();
                }
                foreach(ContentModel.SkillPerk skillPerk in appliedPerkList)
                {
                    if(!_skillPerks[actorSkill.Actor].Contains(skillPerk))
                    {
                        _skillPerks[actorSkill.Actor].Add(skillPerk);
                    }
                }
            }
        }
        
        #region Helper methods

        /// <summary>
        /// Recomputes the level through UpdateLevel and applies perks for each level gained: going
        /// from 2 to 4 requests magnitudes 3 and 4, and a drop applies nothing. For a familiar's
        /// bond skill, each held skill passing the loop's test gets its maximum set, without a
        /// condition, to the bond level plus one, so bond level 4 gives 5. The call ends with a
        /// statistic Update on this skill.
        /// </summary>
        private void UpdateSkill(ContentModel.ActorSkill actorSkill, IPerksEffectsWrapper perksEffectsWrapper)
        {
            // Get initial skill level
            int initLevel = actorSkill.Level;

            // Update calculated level
            actorSkill.UpdateLevel();

            // If level expanded update perks
            if(actorSkill.Level > initLevel)
            {
                for(int i = initLevel + 1; i <= actorSkill.Level; i++)
                {
                    ApplySkillPerk(actorSkill, i, perksEffectsWrapper);
                }
            }

            // If this is familiar bond skill
            if(actorSkill.Actor is ContentModel.Familiar && actorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond)
            {
                // Increate skills max value
                foreach(ContentModel.ActorSkill childActorSkill in GetActorSkills(actorSkill.Actor))
                {
                    if(childActorSkill.Skill == Storage.Repository.Game.FamiliarSystem.Bond && childActorSkill.Skill.Parent == Storage.Repository.Game.FamiliarSystem.Bond)
                    {
                        continue;
                    }
                    int maxlvl = actorSkill.Level + 1;
                    EntityStatistic childStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(childActorSkill);
                    childStatistic.SetValue(StatisticKey.SkillLevelMaximum, maxlvl);
                }
            }

            // Update statistic value
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            statistic.Update();
        }

        #region Helper methods

        /// <summary>
        /// Computes the steps needed to leave the current level. The dominant attribute, treated as
        /// 1 when zero or negative, sets a multiplier: the smallest whole number b from 2 upward
        /// with Level + 1 &lt;= b times the attribute, minus one. The multiplier is scaled by the
        /// skill's SkillTrainModifier as a percent, and for a child also by the parent's percent,
        /// then rounded by Storage.MathHelper.Round.
        /// </summary>
        public int GetNextLevelStepNumber(ContentModel.ActorSkill actorSkill)
        {
            // Get attribute statistic
            EntityStatistic attributeStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill.Actor);

            // Calculate attribute level
            int attributeValue = attributeStatistic.GetValue(StatisticKeyHelper.GetAttributeStatisticKey(actorSkill.Skill.DominantAttribute));
            if(attributeValue <= 0)
            {
                attributeValue = 1;
            }

            // Get step bonus
            int attributeStepBonus = 2;
            // With attribute 3 at level 4, 5 > 6 is false, so b stays 2 and the multiplier is 1.
            // At level 6, 7 > 6 moves b to 3, and the multiplier becomes 2.
            while(actorSkill.Level + 1 > (attributeStepBonus * attributeValue))
            {
                attributeStepBonus++;
            }

            // Decrease bonus
            attributeStepBonus--;

            decimal totalModifier = (decimal)Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill).GetValue(StatisticKey.SkillTrainModifier) / 100;

            // Get skill modifier
            if(actorSkill.Skill.Parent != null)
            {
                ContentModel.ActorSkill parentActorSkill = GetActorSkill(actorSkill.Actor, actorSkill.Skill.Parent);
                totalModifier *= ((decimal)Storage.Repository.Game.StatisticSystem.GetEntityStatistic(parentActorSkill).GetValue(StatisticKey.SkillTrainModifier) / 100);
            }

            // Modifiers of 150 and 100 with a multiplier of 2 give 1.5 times 1.0 times 2, which is
            // 3 steps.
            return Storage.MathHelper.Round(totalModifier * attributeStepBonus);
        }

        /// <summary>
        /// Keeps the first entry for each Skill, so a later actor skill for a Skill already in the
        /// list is dropped. The scan is linear, so its cost grows with the length of the list.
        /// </summary>
        private void AddActorSkillToList(IList<ContentModel.ActorSkill> list, ContentModel.ActorSkill actorSkill)
        {
            for(int i = 0; i < list.Count; i++)
            {
                if(list[i].Skill == actorSkill.Skill)
                {
                    return;
                }
            }

            list.Add(actorSkill);
        }

        /// <summary>
        /// Keeps the input's order and any repeated skills.
        /// </summary>
        private List<ContentModel.Skill> GetSkillsFromActorSkills(IList<ContentModel.ActorSkill> actorSkills)
        {
            List<ContentModel.Skill> newList = new List<ContentModel.Skill>();

            for(int i = 0; i < actorSkills.Count; i++)
            {
                newList.Add(actorSkills[i].Skill);
            }

            return newList;
        }

        /// <summary>
        /// Keeps the skills of a non-Character actor as they are and, for a Character, only those
        /// at InformationLevel.Full. For a Character, GetActorSkills has already removed the bond
        /// skills.
        /// </summary>
        private List<ContentModel.ActorSkill> GetSkillsWhichInformedAbout(ContentModel.AttributedActor actor)
        {
            List<ContentModel.ActorSkill> newList = new List<ContentModel.ActorSkill>();
            foreach(ContentModel.ActorSkill actorSkill in GetActorSkills(actor))
            {
                if(!(actorSkill.Actor is ContentModel.Character) || (actorSkill.Actor is ContentModel.Character && Storage.Repository.Game.InformationSystem.GetInformationLevel((ContentModel.Character)actorSkill.Actor, actorSkill.Skill) == InformationLevel.Full))
                {
                    newList.Add(actorSkill);
                }
            }

            return newList;
        }
        
        #region RemoveOrLowerSkill

        private void RemoveOrExpandSkill(PersistEntity initiator, ContentModel.ActorSkill actorSkill, int levels, ref int removedSkillCount)
        {
            if((actorSkill.Level - levels) <= StatisticHardLevelsHelper.GetMinHardLevel(StatisticKey.SkillLevel) && actorSkill.IsModifiable)
            {
                RemoveFromStatistic(actorSkill);
                removedSkillCount++;
            }
            else
            {
                ExpandLevel(initiator, actorSkill, -levels, null);
            }
        }

        private void RemoveFromStatistic(ContentModel.ActorSkill actorSkill)
        {
            EntityStatistic statistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);
            statistic.RemoveValues(StatisticKey.SkillStep);
            statistic.RemoveValues(StatisticKey.SkillLevelMinimum);
            statistic.RemoveValues(StatisticKey.SkillLevelMaximum);
            statistic.RemoveValues(StatisticKey.SkillLevel);

            EntityStatistic actorStatistic = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill.Actor);
            actorStatistic.RemoveValue(StatisticKey.Skills, actorSkill);
        }

        #endregion

        #region AddSkill

        /// <summary>
        /// Adds skill unless an entry for the same Skill already exists; in that case the existing
        /// entry's Level is raised to the new one if higher, and false is returned. Null input also
        /// returns false, and true means the entry was added, which InitializeMonster uses to
        /// decide whether to save.
        /// </summary>
        private bool AddSkill(ICollection<ContentModel.ActorSkill> actorSkills, ContentModel.ActorSkill skill)
        {
            if(skill == null)
            {
                return false;
            }

            foreach(ContentModel.ActorSkill actorSkill in actorSkills)
            {
                if(actorSkill.Skill == skill.Skill)
                {
                    if(actorSkill.Level < skill.Level)
                    {
                        actorSkill.Level = skill.Level;
                    }
                    return false;
                }
            }

            actorSkills.Add(skill);

            return true;
        }

        #endregion

        #region CreateActorSkill

        /// <summary>
        /// Defaults are level 0, minimum 0, maximum 10, modifiable and saved at once.
        /// </summary>
        private ContentModel.ActorSkill CreateActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill)
        {
            return CreateActorSkill(actor, skill, 0, 0, 10, true, true);
        }

        /// <summary>
        /// Uses the same defaults with caller-chosen modifiability; SetLevel passes false.
        /// </summary>
        private ContentModel.ActorSkill CreateActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill, bool isModifiable)
        {
            return CreateActorSkill(actor, skill, 0, 0, 10, isModifiable, true);
        }

        /// <summary>
        /// Unlike the other overloads this one does not save, so InitializeMonster can save the
        /// instance only when it is kept.
        /// </summary>
        private ContentModel.ActorSkill CreateActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill, int level)
        {
            return CreateActorSkill(actor, skill, level, 0, 10, true, false);
        }

        private ContentModel.ActorSkill CreateActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, int minimum, int maximum)
        {
            return CreateActorSkill(actor, skill, level, minimum, maximum, true, true);
        }

        /// <summary>
        /// Returns null for a null actor or skill. When autoSave is set, the new ActorSkill is
        /// saved before the fields below are assigned. The result is not added to any statistic, so
        /// callers register it in the actor's Skills statistic themselves.
        /// </summary>
        private ContentModel.ActorSkill CreateActorSkill(ContentModel.AttributedActor actor, ContentModel.Skill skill, int level, int minimum, int maximum, bool isModifiable, bool autoSave)
        {
            if(actor == null || skill == null)
            {
                return null;
            }

            ContentModel.ActorSkill actorSkill = Storage.Repository.Game.RootDB.CreateObject<ContentModel.ActorSkill>();
            if(autoSave)
            {
                Storage.Repository.Game.RootDB.SaveObject(actorSkill);
            }

            actorSkill.Actor = actor;
            actorSkill.Skill = skill;
            actorSkill.Level = level;
            actorSkill.LevelMinimum = minimum;
            actorSkill.LevelMaximum = maximum;
            actorSkill.Step = 0;
            actorSkill.IsModifiable = isModifiable;

            return actorSkill;
        }

        #endregion
        
        #endregion
        #endregion
    }
}

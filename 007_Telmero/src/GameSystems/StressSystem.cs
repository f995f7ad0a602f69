/*
 * Keeps one Stress entity per character and routes every read and change of its level, maximum and
 * minimum through the statistic system's EntityStatistic for that Stress. The Increase and Set
 * methods pass a condition to the statistic. The Expand methods compute an absolute value from the
 * Stress object's own properties and write it with SetValue. A daily cycle uses two pairs of
 * lists: IllnessCatching fills the current-day lists, ClearIllCharactersList moves them into the
 * previous-day lists, and the IsCharacterIll queries read only the previous-day lists. Stress
 * points the player spends are buffered in SpendedStressPoints until UpdatePlayerStress adds them
 * to the player's level.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ContentModel;
using Telmero.Statistic;
using Telmero.Storage;

namespace Telmero.GameSystems
{
    [Serializable]
    public class StressSystem : BaseSystem
    {
        /// <summary>
        /// Entries are added by Initialize or on demand by GetStress, and are removed and disposed
        /// by CleanoutObject.
        /// </summary>
        private readonly Dictionary<Character, Stress> _stresses = new Dictionary<Character, Stress>();

        /// <summary>
        /// Results of the last completed day; these are what IsCharacterIllDueDamage and
        /// IsCharacterIllDueStress report.
        /// </summary>
        private List<Character> _prevDayDamagedCaharacters = new List<Character>();
        private List<Character> _prevDayIllCharacters = new List<Character>();

        /// <summary>
        /// Filled during the current day by IllnessCatching and rotated into the previous-day lists
        /// by ClearIllCharactersList.
        /// </summary>
        private List<Character> _damagedCaharacters = new List<Character>();
        private List<Character> _illCharacters = new List<Character>();

        public int SpendedStressPoints
        {
            get
            {
                return _spendedStressPoints;
            }

            // The value is clamped to 0..GetTotalStressPoints(), which is the player's stress
            // maximum. The upper bound is applied first, so a negative maximum still ends at 0.
            // Example: with a maximum of 10, setting 15 stores 10 and setting -3 stores 0.
            set
            {
                _spendedStressPoints = value;

                int totalPoints = GetTotalStressPoints();

                if (_spendedStressPoints > totalPoints)
                {
                    _spendedStressPoints = totalPoints;
                }

                if (_spendedStressPoints < 0)
                {
                    _spendedStressPoints = 0;
                }
            }
        }

        #region BaseSystem

        /// <summary>
        /// Adds a Stress for every character in the root database that lacks one; existing entries,
        /// such as those loaded from a save, are kept.
        /// </summary>
        public override void Initialize()
        {
            foreach (Character character in Repository.Game.RootDB.GetList(typeof(Character)))
            {
                if (!_stresses.ContainsKey(character))
                {
                    _stresses[character] = this.CreateStress(character);
                }
            }
        }

        public override void CleanoutObject(object cleanoutObject)
        {
            // The entry is removed before the Stress is disposed, so a later GetStress for that
            // character creates a new Stress instead of returning the disposed one.
            if (cleanoutObject is Character && _stresses.ContainsKey((Character)cleanoutObject))
            {
                Stress stress = _stresses[(Character)cleanoutObject];
                _stresses.Remove((Character)cleanoutObject);
                stress.Dispose();
            }
        }

        /// <summary>
        /// This write order must match the read order in LoadFromStream: spent points, the stress
        /// map, the current-day lists, then the previous-day lists.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WriteInt32(_spendedStressPoints, stream);
            PersistEntitySerializer.WriteDictionary(_stresses, stream);

            PersistEntitySerializer.WritePersistEntityList(_damagedCaharacters, stream);
            PersistEntitySerializer.WritePersistEntityList(_illCharacters, stream);

            PersistEntitySerializer.WritePersistEntityList(_prevDayDamagedCaharacters, stream);
            PersistEntitySerializer.WritePersistEntityList(_prevDayIllCharacters, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            // Assigned to the field directly, so the loaded value does not go through the setter's
            // clamp.
            _spendedStressPoints = PersistEntitySerializer.ReadInt32(stream);
            // Filled in place because the readonly field cannot be reassigned.
            PersistEntitySerializer.ReadDictionary(_stresses, stream);

            _damagedCaharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
            _illCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);

            _prevDayDamagedCaharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
            _prevDayIllCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
        }

        #endregion

        #region StressSystemMethods Increase/Set/Expand

        /// <summary>
        /// Adds levels through the statistic under the given condition, with no clamping against
        /// the minimum or the maximum.
        /// </summary>
        public SystemExecutionResult IncreaseStressLevel(PersistEntity initiator, Character character, int levels, ExistenceCondition condition)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));
            entityStatistic.ChangeValue(StatisticKey.StressLevel, condition, levels);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// A Familiar initiator redirects the change to its own Character. Lowering stops at
        /// StressMinimum: with maximum 5, minimum 3 and levels -4, the new level 1 becomes 3 and
        /// the statistic changes by -2. Lowering fails if the maximum is already below the minimum.
        /// Raising is never clamped.
        /// </summary>
        public SystemExecutionResult IncreaseStressMaximum(PersistEntity initiator, Character character, int levels, ExistenceCondition condition)
        {
            if (initiator is Familiar)
            {
                character = ((Familiar)initiator).Character;
            }

            if (character == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));

            int currentLevel = entityStatistic.GetValue(StatisticKey.StressMaximum);
            int minimum = entityStatistic.GetValue(StatisticKey.StressMinimum);

            int newLevel = currentLevel + levels;

            if (levels < 0)
            {
                if (currentLevel < minimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (currentLevel + levels < minimum)
                {
                    newLevel = minimum;
                }
            }

            // ChangeValue takes a delta, so the clamped target is turned back into a difference.
            entityStatistic.ChangeValue(StatisticKey.StressMaximum, condition, newLevel - currentLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Raising stops at StressMaximum: with minimum 2, maximum 6 and levels 10, the new level
        /// 12 becomes 6 and the change is +4. Raising fails when the minimum already exceeds the
        /// maximum. Lowering has no check, so the minimum can drop below 0.
        /// </summary>
        public SystemExecutionResult IncreaseStressMinimum(PersistEntity initiator, Character character, int levels, ExistenceCondition condition)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));

            int maximum = entityStatistic.GetValue(StatisticKey.StressMaximum);
            int minimum = entityStatistic.GetValue(StatisticKey.StressMinimum);

            int newLevel = minimum + levels;

            if (levels > 0)
            {
                if (maximum < minimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (newLevel > maximum)
                {
                    newLevel = maximum;
                }
            }

            entityStatistic.ChangeValue(StatisticKey.StressMinimum, condition, newLevel - minimum);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Reads the current level from the Stress object and writes an absolute value with no
        /// condition. Lowering stops at StressMinimum: level 4, minimum 2 and levels -5 give 2.
        /// Lowering fails if the level is already below the minimum, and raising has no upper
        /// limit.
        /// </summary>
        public SystemExecutionResult ExpandStressLevel(PersistEntity initiator, Character character, int levels)
        {
            Stress stress = this.GetStress(character);
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(stress);

            int minimum = entityStatistic.GetValue(StatisticKey.StressMinimum);

            int newLevel = stress.Level + levels;

            if (levels < 0)
            {
                if (stress.Level < minimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (stress.Level + levels < minimum)
                {
                    newLevel = minimum;
                }
            }

            entityStatistic.SetValue(StatisticKey.StressLevel, newLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Lowering stops at a floor of 0 rather than at StressMinimum: LevelMaximum 3 with levels
        /// -5 gives 0. It fails only when LevelMaximum is already negative.
        /// </summary>
        public SystemExecutionResult ExpandStressMaximum(PersistEntity initiator, Character character, int levels)
        {
            Stress stress = this.GetStress(character);
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(stress);

            int minimum = 0; //Default Stress minimum;

            int newLevel = stress.LevelMaximum + levels;

            if (levels < 0)
            {
                if (stress.LevelMaximum < minimum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (newLevel < minimum)
                {
                    newLevel = minimum;
                }
            }

            entityStatistic.SetValue(StatisticKey.StressMaximum, newLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Raising stops at StressMaximum as read from the statistic, and lowering stops at 0; each
        /// direction fails if LevelMinimum is already past its bound. Example: LevelMinimum 1,
        /// maximum 4 and levels 6 give 4.
        /// </summary>
        public SystemExecutionResult ExpandStressMinimum(PersistEntity initiator, Character character, int levels)
        {
            Stress stress = this.GetStress(character);
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(stress);

            int maximum = entityStatistic.GetValue(StatisticKey.StressMaximum);

            int newLevel = stress.LevelMinimum + levels;

            if (levels > 0)
            {
                if (stress.LevelMinimum > maximum)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (newLevel > maximum)
                {
                    newLevel = maximum;
                }
            }

            if (levels < 0)
            {
                if (stress.LevelMinimum < 0)
                {
                    return SystemExecutionResult.DefaultFailure;
                }
                else if (newLevel < 0)
                {
                    newLevel = 0;
                }
            }

            entityStatistic.SetValue(StatisticKey.StressMinimum, newLevel);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// The overload without a condition, which IllnessRecovery calls with a null initiator;
        /// neither overload checks any bounds.
        /// </summary>
        public SystemExecutionResult SetStressLevel(PersistEntity initiator, Character character, int level)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));
            entityStatistic.SetValue(StatisticKey.StressLevel, level);

            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult SetStressLevel(PersistEntity initiator, Character character, int level, ExistenceCondition condition)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));
            entityStatistic.SetValue(StatisticKey.StressLevel, condition, level);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// A level below the current StressMinimum is rejected rather than clamped, and nothing
        /// changes.
        /// </summary>
        public SystemExecutionResult SetStressMaximum(PersistEntity initiator, Character character, int level, ExistenceCondition condition)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));

            int minimum = entityStatistic.GetValue(StatisticKey.StressMinimum);

            if (level < minimum)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            entityStatistic.SetValue(StatisticKey.StressMaximum, condition, level);

            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// A level above the current StressMaximum is rejected; any other value is set as given.
        /// </summary>
        public SystemExecutionResult SetStressMinimum(PersistEntity initiator, Character character, int level, ExistenceCondition condition)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(this.GetStress(character));

            int maximum = entityStatistic.GetValue(StatisticKey.StressMaximum);

            if (level > maximum)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            entityStatistic.SetValue(StatisticKey.StressMinimum, condition, level);

            return SystemExecutionResult.Success;
        }

        #endregion

        #region UpdateMethods

        /// <summary>
        /// Reads the previous-day list, so a character caught today is reported only after
        /// ClearIllCharactersList has run.
        /// </summary>
        public bool IsCharacterIllDueStress(Character character)
        {
            return _prevDayIllCharacters.Contains(character);
        }

        public bool IsCharacterIllDueDamage(Character character)
        {
            return _prevDayDamagedCaharacters.Contains(character);
        }

        /// <summary>
        /// The lists are rotated, not just cleared: today's lists become the previous-day lists,
        /// new empty lists start the next day, and the old previous-day lists are dropped.
        /// </summary>
        public void ClearIllCharactersList()
        {
            _prevDayIllCharacters = _illCharacters;
            _illCharacters = new List<Character>();

            _prevDayDamagedCaharacters = _damagedCaharacters;
            _damagedCaharacters = new List<Character>();
        }

        /// <summary>
        /// Adds the buffered spent points to the player's current level and then resets the buffer
        /// to 0.
        /// </summary>
        public void UpdatePlayerStress()
        {
            Stress playerStress = this.GetStress(Repository.Game.SystemObjects.Player);
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(playerStress);

            entityStatistic.SetValue(StatisticKey.StressLevel, playerStress.Level + SpendedStressPoints);
            SpendedStressPoints = 0;
        }

        /// <summary>
        /// Each character that is ill first recovers and is then tested again, so a character can
        /// fall ill again in the same pass right after recovering.
        /// </summary>
        public void UpdateIllnessStatus()
        {
            foreach (Character character in Repository.Game.RootDB.GetList(typeof(Character)))
            {
                if (character.IsIll)
                {
                    this.IllnessRecovery(character);
                }

                this.IllnessCatching(character);
            }
        }

        /// <summary>
        /// Resets the stress level to 0 but leaves vitality as it is; DamageRecovery is the
        /// separate path that restores vitality.
        /// </summary>
        public void IllnessRecovery(Character character)
        {
            character.IsIll = false;
            this.SetStressLevel(null, character, 0);
        }

        /// <summary>
        /// There are two independent causes: vitality at or below 0 records damage, and a failed
        /// stress test records stress illness. Both can apply on the same day, and the Contains
        /// checks keep each list free of duplicates.
        /// </summary>
        public void IllnessCatching(Character character)
        {
            int vitality = Repository.Game.StatisticSystem.GetEntityValue(character, StatisticKey.VitalityLevel);

            if (vitality <= 0)
            {
                character.IsIll = true;

                if (!_damagedCaharacters.Contains(character))
                {
                    this._damagedCaharacters.Add(character);
                }
            }

            if (this.TestStress(character))
            {
                character.IsIll = true;

                if (!_illCharacters.Contains(character))
                {
                    this._illCharacters.Add(character);
                }
            }
        }

        /// <summary>
        /// Restores vitality to its maximum and clears the ill flag, but does not touch stress or
        /// the daily lists.
        /// </summary>
        public void DamageRecovery(Character character)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(character);
            int vitalityMax = entityStatistic.GetValue(StatisticKey.VitalityMaximum);

            character.IsIll = false;
            entityStatistic.SetValue(StatisticKey.VitalityLevel, vitalityMax);
        }

        #endregion

        #region get methods

        /// <summary>
        /// A null character gives null, which the callers pass on to the statistic system. Any
        /// other character gets a Stress created and stored on first access, so even read-only
        /// queries can create entities.
        /// </summary>
        public Stress GetStress(Character character)
        {
            if (character == null)
            {
                return null;
            }

            if (!_stresses.ContainsKey(character))
            {
                _stresses[character] = this.CreateStress(character);
            }

            return _stresses[character];
        }

        public int GetStressLevel(Character character)
        {
            Stress stress = this.GetStress(character);
            return Repository.Game.StatisticSystem.GetEntityStatistic(stress).GetValue(StatisticKey.StressLevel);
        }

        public int GetStressMaximum(Character character)
        {
            Stress stress = this.GetStress(character);
            return Repository.Game.StatisticSystem.GetEntityStatistic(stress).GetValue(StatisticKey.StressMaximum);
        }

        /// <summary>
        /// The player's stress maximum; this is the cap that the SpendedStressPoints setter
        /// applies.
        /// </summary>
        public int GetTotalStressPoints()
        {
            Stress stress = this.GetStress(Repository.Game.SystemObjects.Player);
            return Repository.Game.StatisticSystem.GetEntityValue(stress, StatisticKey.StressMaximum);
        }

        /// <summary>
        /// Example: a maximum of 10 with 3 points spent gives 7.
        /// </summary>
        public int GetAvailableStressPoints()
        {
            return this.GetTotalStressPoints() - this.SpendedStressPoints;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Illness from stress needs both a level above the maximum and a Resolve power roll with
        /// the best class skill that comes in under that level. Example: with maximum 5 and level
        /// 7, a roll of 6 means illness and a roll of 7 does not.
        /// </summary>
        private bool TestStress(Character character)
        {
            int idx = this.GetStressLevel(character);

            return idx > this.GetStressMaximum(character) &&
                Repository.Game.RollSystem.Power(character, this.GetHighestClassSkill(character), AttributeType.Resolve) < idx;
        }

        /// <summary>
        /// Picks the class skill with the strictly highest level, so a tie keeps the earlier class.
        /// If no class has a level above 0, maxSkill stays null and is passed to GetActorSkill as
        /// null.
        /// </summary>
        private ActorSkill GetHighestClassSkill(Character character)
        {
            Skill maxSkill = null;
            int maxSkillLevel = 0;

            foreach(Clazz choosenClass in character.StudyClasses)
            {
                int skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(character, choosenClass.ClassSkill);

                if (skillLevel > maxSkillLevel)
                {
                    maxSkill = choosenClass.ClassSkill;
                    maxSkillLevel = skillLevel;
                }
            }

            return Repository.Game.SkillSystem.GetActorSkill(character, maxSkill);
        }

        private Stress CreateStress(Character character)
        {
            return this.CreateStress(character, 0);
        }

        private Stress CreateStress(Character character, int level)
        {
            return this.CreateStress(character, level, 0);
        }

        /// <summary>
        /// A new Stress gets its owner, level and minimum here; the two shorter overloads pass 0
        /// for both numbers, and the maximum is not set here.
        /// </summary>
        private Stress CreateStress(Character character, int level, int minimum)
        {
            Stress stress = Repository.Game.RootDB.CreateAndSaveObject<Stress>();
            stress.Owner = character;
            stress.Level = level;
            stress.LevelMinimum = minimum;
            return stress;
        }

        #endregion

        /// <summary>
        /// Backing field for SpendedStressPoints; the load path writes it without the setter's
        /// clamp.
        /// </summary>
        private int _spendedStressPoints;
    }
}

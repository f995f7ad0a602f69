/*
 * Keeps the link between characters and classes as Study objects and manages each study's level
 * and extra credit. A study is stored in the Studies statistic list of both the character and the
 * class under a StudyCondition. GetStudy creates that link on demand and then searches the
 * character's list. Level changes go through the statistic system. ExpandStudyLevel also caps the
 * level at a hard maximum and applies every class perk whose magnitude matches each newly reached
 * level. Applied perks are recorded per character in a dictionary that is saved and loaded with
 * the system, so a perk runs at most once per character.
 */
namespace Telmero.GameSystems
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Collections.Generic;
  using Telmero.DateAndTime;
  using Telmero.Resolving;
  using Telmero.Statistic;
  using Telmero.Storage;
  using Telmero.Wrappers;
  using ContentModel;

  [Serializable]
  public class StudySystem : BaseSystem
  {
    #region Fields

    /// <summary>
    /// Predicate used by the private GetStudies overload to keep only matching studies.
    /// </summary>
    public delegate bool FilterStudiesDelegate(Study study);

    #region StaticFields

    #endregion StaticFields

    #region InstanceFields

    /// <summary>
    /// Record of perks already applied to each character; ApplyClazzPerk checks it before running a
    /// perk and then extends it.
    /// </summary>
    private readonly Dictionary<Character, List<ClazzPerk>> _clazzPerks =
        new Dictionary<Character, List<ClazzPerk>>();

    #endregion InstanceFields

    #endregion Fields

    #region Methods

    /// <summary>
    /// Links the character to every class in StudyClasses; classes already linked are skipped by
    /// the callee.
    /// </summary>
    public void InitializeCharacter(Character character)
    {
      for (int i = 0; i < character.StudyClasses.Count; i++)
      {
        CreateStudyBetweenCharacterAndClazz(character, character.StudyClasses[i]);
      }
    }

    public override void SaveToStream(Stream stream)
    {
      PersistEntitySerializer.WriteDictionaryList(_clazzPerks, stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      PersistEntitySerializer.ReadDictionaryList(_clazzPerks, stream);
    }

    #region StudyLevel

    /// <summary>
    /// The character and class overloads resolve the study through GetStudy, which creates it if it
    /// is missing, so they fail only on a null character or class.
    /// </summary>
    public SystemExecutionResult IncreaseStudyLevel(PersistEntity initiator, Character character, Clazz clazz, int levels, ExistenceCondition condition)
    {
      Study study = GetStudy(character, clazz);
      return IncreaseStudyLevel(initiator, study, levels, condition);
    }

    public SystemExecutionResult IncreaseStudyLevel(PersistEntity initiator, Study study, int levels, ExistenceCondition condition)
    {
      if (study == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(study);
      int currentLevel = entityStatistic.GetValue(StatisticKey.StudyLevel);
      // The new value is the current level plus levels, so 2 plus 3 gives 5; it is written under
      // the condition with no cap.
      entityStatistic.ChangeValue(StatisticKey.StudyLevel, condition, currentLevel + levels);
      return SystemExecutionResult.Success;
    }

    public SystemExecutionResult ExpandStudyLevel(PersistEntity initiator, Character character, Clazz clazz, int levels, IPerksEffectsWrapper perksEffectsWrapper)
    {
      Study study = GetStudy(character, clazz);
      return ExpandStudyLevel(initiator, study, levels, perksEffectsWrapper);
    }

    public SystemExecutionResult ExpandStudyLevel(PersistEntity initiator, Study study, int levels, IPerksEffectsWrapper perksEffectsWrapper)
    {
      if (study == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(study);
      // Reads the current level from study.Level, not from the statistic as IncreaseStudyLevel
      // does.
      int currentLevel = study.Level;
      int newLevel = currentLevel + levels;
      int maxHardLevel = StatisticHardLevelsHelper.GetMaxHardLevel(StatisticKey.StudyLevel);
      // Fails when the study is already at the hard maximum; otherwise the target is clamped, so
      // level 8 plus 5 with a maximum of 10 gives 10.
      if (currentLevel >= maxHardLevel)
      {
        return SystemExecutionResult.AlreadyMaximumLevelFailure;
      }

      if (newLevel >= maxHardLevel)
      {
        newLevel = maxHardLevel;
      }

      // Written without a condition, unlike SetStudyLevel.
      entityStatistic.SetValue(StatisticKey.StudyLevel, newLevel);
      if (newLevel > currentLevel)
      {
        // Applies perks for each newly reached level, so going from 8 to 10 applies levels 9 and
        // 10. A negative levels argument still lowers the stored level above but applies no perks.
        for (int i = currentLevel + 1; i <= newLevel; i++)
        {
          ApplyClazzPerk(study, i, perksEffectsWrapper);
        }
      }

      return SystemExecutionResult.Success;
    }

    public SystemExecutionResult ExpandExtraCredit(PersistEntity initiator, Character character, Clazz clazz, int levels)
    {
      Study study = GetStudy(character, clazz);
      return ExpandExtraCredit(initiator, study, levels);

    }

    public SystemExecutionResult ExpandExtraCredit(PersistEntity initiator, Study study, int levels)
    {
      if (study == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(study);
      
      int newLevel = study.ExtraCredit + levels;
      int maxHardLevel = StatisticHardLevelsHelper.GetMaxHardLevel(StatisticKey.ExtraCredit);
      // Unlike ExpandStudyLevel, exceeding the maximum fails instead of clamping, so 4 plus 3 with
      // a maximum of 6 is rejected; reaching the maximum exactly is allowed.
      if (newLevel > maxHardLevel)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      entityStatistic.SetValue(StatisticKey.ExtraCredit, newLevel);
      return SystemExecutionResult.Success;
    }

    public SystemExecutionResult SetStudyLevel(PersistEntity initiator, Character character, Clazz clazz, int level, ExistenceCondition condition)
    {
      Study study = GetStudy(character, clazz);
      return SetStudyLevel(initiator, study, level, condition);
    }

    public SystemExecutionResult SetStudyLevel(PersistEntity initiator, Study study, int level, ExistenceCondition condition)
    {
      if (study == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(study);
      entityStatistic.SetValue(StatisticKey.StudyLevel, condition, level);
      return SystemExecutionResult.Success;
    }

    public int GetStudyLevel(Character character, Clazz clazz)
    {
      // GetStudy may create the study, so even reading a level links the character and class.
      return Repository.Game.StatisticSystem.GetEntityValue(GetStudy(character, clazz), StatisticKey.StudyLevel);
    }

    public int GetExtraCredit(Character character, Clazz clazz)
    {
      return Repository.Game.StatisticSystem.GetEntityValue(GetStudy(character, clazz), StatisticKey.ExtraCredit);
    }

    #endregion StudyLevel

    #region Study

    public Study GetStudy(Character character, Clazz clazz)
    {
      // Null input yields null, which the level methods turn into DefaultFailure.
      if (character == null || clazz == null)
      {
        return null;
      }

      if (!IsStudyExists(character, clazz))
      {
        CreateStudyBetweenCharacterAndClazz(character, clazz);
      }

      // Returns the first study in the character's list whose Clazz matches; the class's own list
      // is not consulted.
      foreach (var study in GetStudies(character))
      {
        if (study.Clazz == clazz)
        {
          return study;
        }
      }

      return null;
    }

    public List<Study> GetStudies(Character character)
    {
      return GetStudies(character, null);
    }

    public void CreateStudyBetweenCharacterAndClazz(Character character, Clazz clazz)
    {
      if (!IsStudyExists(character, clazz))
      {
        Study study = CreateStudy(character, clazz);
        // A new StudyCondition naming the pair is stored together with the study in both lists.
        StudyCondition studyCondition = Repository.Game.RootDB.CreateAndSaveObject<StudyCondition>();
        studyCondition.Clazz = clazz;
        studyCondition.Character = character;

        Repository.Game.StatisticSystem.GetEntityStatistic(character).
            AddValue(StatisticKey.Studies, studyCondition, study);
        Repository.Game.StatisticSystem.GetEntityStatistic(clazz).
          AddValue(StatisticKey.Studies, studyCondition, study);
      }
    }

    public void RemoveStudyBetweenCharacterAndClazz(Character character, Clazz clazz)
    {
      // Removes the study from the character's and the class's Studies lists only when a link
      // exists.
      if (IsStudyExists(character, clazz))
      {
        Study study = GetStudy(character, clazz);
        Repository.Game.StatisticSystem.GetEntityStatistic(character).RemoveValue(StatisticKey.Studies, study);
        Repository.Game.StatisticSystem.GetEntityStatistic(clazz).RemoveValue(StatisticKey.Studies, study);
      }
    }

    public bool IsStudyExists(Character character, Clazz clazz)
    {
      if (character == null || clazz == null)
      {
        return false;
      }

      // Only the character's list is searched.
      var studies = GetStudies(character, study => study.Clazz == clazz);
      return studies.Count > 0;
    }

    #endregion Study

    private void ApplyClazzPerk(Study study, int studyLevel, IPerksEffectsWrapper perksEffectsWrapper)
    {
      List<ClazzPerk> newPerks = new List<ClazzPerk>();
      for (int i = 0; i < study.Clazz.ClazzPerks.Count; i++)
      {
        ClazzPerk clazzPerk = study.Clazz.ClazzPerks[i];
        // Only perks whose Magnitude equals this exact level are considered.
        if (clazzPerk.Magnitude != studyLevel)
        {
          continue;
        }

        // A perk runs only if the character has no record yet or the record does not contain it.
        if ((!_clazzPerks.ContainsKey(study.Character) ||
            _clazzPerks.ContainsKey(study.Character) && !_clazzPerks[study.Character].Contains(clazzPerk)))
        {

          // Each perk's effect runs immediately, and the record is updated only after all matching
          // perks for this level have run.
          Repository.Game.DeusExMachinaSystem.ExecutePerkEffect(study.Character, clazzPerk.Effect, perksEffectsWrapper);
          newPerks.Add(clazzPerk);
        }
      }
      
      if (newPerks.Count > 0)
      {
        // The per-character list is created lazily, and duplicates are skipped when perks are
        // added.
        if (!_clazzPerks.ContainsKey(study.Character))
        {
          _clazzPerks[study.Character] = new List<ClazzPerk>();
        }
        
        for (int i = 0; i < newPerks.Count; i++)
        {
          ClazzPerk perk = newPerks[i];
          if (!_clazzPerks[study.Character].Contains(perk))
          {
            _clazzPerks[study.Character].Add(perk);
          }
        }
      }

    }

    private List<Study> GetStudies(PersistEntity character, FilterStudiesDelegate filterDelegate)
    {
      List<Study> result = new List<Study>();
      EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(character);
      List<PersistEntity> studies = entityStatistic.GetValues(StatisticKey.Studies);
      for (int i = 0; i < studies.Count; i++)
      {
        PersistEntity studyPersistEntity = studies[i];
        // Entries in the Studies list that are not Study objects are ignored.
        if (studyPersistEntity is Study)
        {
          if (filterDelegate == null)
          {
            result.Add((Study) studyPersistEntity);
          }
          else if (filterDelegate((Study) studyPersistEntity))
          {
            result.Add((Study) studyPersistEntity);
          }
        }
      }
      return result;
    }

    private Study CreateStudy(Character character, Clazz clazz)
    {
      // New studies start at level 0.
      return CreateStudy(character, clazz, 0);
    }

    private Study CreateStudy(Character character, Clazz clazz, int level)
    {
      Study study = Repository.Game.RootDB.CreateAndSaveObject<Study>();
      study.Character = character;
      study.Clazz = clazz;
      study.Level = level;
      return study;
    }

    #endregion Methods
  }
}

/*
 * Tracks each character's academic and conduct reprimands, detentions, hall sessions and the court
 * that decides expulsion. Reprimands reach a character through the public reprimand methods and
 * through Update's low-relationship roll. All of these funnel into Reprimand and then
 * IncreaseLevelOfPart, which raises a ReprimandPart's grades and confiscates illegal items. A part
 * at full level instead places the character in _praetextaCourt. MakePraetextaCourt then either
 * clears the record and flags the character in _expulsion, or expels the player. The three
 * collections are persisted through SaveToStream and LoadFromStream, which must read back in the
 * same order they write.
 */
namespace Telmero.GameSystems
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using ContentModel;
  using Objects;
  using Storage;
  using Statistic;
  using Wrappers;
  using Scheduler;
  using DateAndTime;
  using Common.Commands;
  using Feedback;
  using Inventory;
  using Reprimand;

  [Serializable]
  public class ReprimandSystem : BaseSystem
  {
    /// <summary>
    /// One Reprimand record per character, created on first request by GetReprimand.
    /// </summary>
    private Dictionary<Character, Telmero.Reprimand.Reprimand> _reprimands = new Dictionary<Character, Telmero.Reprimand.Reprimand>();
    /// <summary>
    /// Characters waiting for a court hearing; PraetextaCourt keeps it free of duplicates.
    /// </summary>
    private List<Character> _praetextaCourt = new List<Character>();
    /// <summary>
    /// Characters who won a court hearing; only the presence of a key is checked, and any later
    /// grade 2 or 3 reprimand expels them.
    /// </summary>
    private Dictionary<Character, bool> _expulsion = new Dictionary<Character, bool>();

    /// <summary>
    /// Runs the per-character checks first, then the month-end conduct reset, then the player's
    /// suspension feedback.
    /// </summary>
    public void Update()
    {
      IList<PersistEntity> characters = Repository.Game.RootDB.GetList(typeof (Character));
      foreach (Character item in characters)
      {
        ReprimandLowRelationship(item);
        // Hall sessions can only be escaped through the Saturday quiz roll.
        if (Repository.Game.NowDateTime.Date.DayOfWeek == DayOfWeekAM.Saturday)
        {
          TryExcuseFromHallSession(item);
        }
      }

      if (DateAndTimeHelper.IsMonthLastDay(Repository.Game.NowDateTime))
      {
        Repository.Game.ReprimandSystem.ResetConductLevels();
      }

      // A full academic or conduct part on the player only raises the suspended feedback here; the
      // court itself is entered through PraetextaCourt.
      Telmero.Reprimand.Reprimand playerReprimand = GetReprimand(Repository.Game.SystemObjects.Player);
      if (playerReprimand.Academic.IsFullLevel || playerReprimand.Conduct.IsFullLevel)
      {
        Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(FeedbackRecordFactory.GetSuspendedFeedbackRecord());
      }
    }

    /// <summary>
    /// Uses the character's own discovery chance; a chance of 100 or more skips the roll. A null
    /// instructor lets Reprimand pick a random one.
    /// </summary>
    public bool ReprimandByChance(Character character)
    {
      int discoveryChance = Repository.Game.StatisticSystem.GetEntityStatistic(character).GetValue(StatisticKey.ChanceOfDiscovery);
      if (discoveryChance <= 0)
      {
        return false;
      }

      return (discoveryChance >= 100 || ChanceGenerator.ChanceLessOrEqualRealized(discoveryChance)) && Repository.Game.ReprimandSystem.ReprimandConduct(character, null, 1);
    }

    public bool ReprimandByChance(Character character, PersistEntity tabooEntity)
    {
      // An ability with zero duration is never reported.
      if (tabooEntity is Ability && ((ActionEntityBase)tabooEntity).Duration == 0)
      {
        return false;
      }

      int discoveryChance = Repository.Game.StatisticSystem.GetEntityStatistic(tabooEntity).GetValue(StatisticKey.ChanceOfDiscovery);
      if (discoveryChance <= 0)
      {
        return false;
      }

      return (discoveryChance >= 100 || ChanceGenerator.ChanceLessOrEqualRealized(discoveryChance)) && Repository.Game.ReprimandSystem.ReprimandConduct(character, null, 1);
    }

    public void ReprimandAcademic(Character character, Instructor instructor, int magnitude)
    {
      if (character == null)
      {
        return;
      }

      Reprimand(character, instructor, GetReprimand(character).Academic, magnitude);
    }

    public bool ReprimandConduct(Character character, Instructor instructor, int magnitude)
    {
      if (character == null)
      {
        return false;
      }

      return Reprimand(character, instructor, GetReprimand(character).Conduct, magnitude);
    }

    /// <summary>
    /// Lazily builds the record with both parts linked back to it, so any query, including the
    /// detention checks below, creates and saves a record for a character who had none. Returns
    /// null only for a null character.
    /// </summary>
    public Telmero.Reprimand.Reprimand GetReprimand(Character character)
    {
      if (character == null)
      {
        return null;
      }

      if (!_reprimands.ContainsKey(character))
      {
        Telmero.Reprimand.Reprimand reprimand = Repository.Game.RootDB.CreateAndSaveObject<Telmero.Reprimand.Reprimand>();
        reprimand.Character = character;
        reprimand.Academic = Repository.Game.RootDB.CreateAndSaveObject<ReprimandPart>();
        reprimand.Academic.IsAcademic = true;
        reprimand.Academic.Reprimand = reprimand;
        reprimand.Conduct = Repository.Game.RootDB.CreateAndSaveObject<ReprimandPart>();
        reprimand.Conduct.IsAcademic = false;
        reprimand.Conduct.Reprimand = reprimand;

        _reprimands[character] = reprimand;
      }

      return _reprimands[character];
    }

    public bool IsCharacterPraetextaCourt(Character character)
    {
      return _praetextaCourt.Contains(character);
    }

    public bool IsCharacterDetention(Character character)
    {
      // Counts a pending hall session as detention too.
      return IsDetention(GetReprimand(character)) || IsHallSession(GetReprimand(character));
    }

    public bool IsCharacterHallSession(Character character)
    {
      return IsHallSession(GetReprimand(character));
    }

    public List<Detention> GetDetentions(Character character)
    {
      // Returns a copy, so callers can change the list without touching the stored detentions.
      return new List<Detention>(GetReprimand(character).Detentions);
    }

    public List<Detention> GetDetentions(Character character, DayOfWeekAM dayOfWeek)
    {
      return GetReprimand(character).GetDetentions(dayOfWeek);
    }

    public List<Character> GetPraetextaCourtCharacters()
    {
      return new List<Character>(_praetextaCourt);
    }

    /// <summary>
    /// Removes the detention only when the skill quiz excuses the character. Whether or not it
    /// succeeds, the character then gains one relationship level with every other character whose
    /// evening action today is a detention. That other character's first detention for today must
    /// have the same instructor.
    /// </summary>
    public bool TryExcuseFromDetention(Detention detention, IPerksEffectsWrapper perksEffectsWrapper)
    {
      bool result = false;

      if (detention == null)
      {
        return result;
      }

      Telmero.Reprimand.Reprimand reprimand = GetReprimand(detention.Character);
      foreach (Detention item in reprimand.Detentions)
      {
        if (item == detention)
        {
          if (IsCharacterExcuseFromDetention(detention, perksEffectsWrapper))
          {
            reprimand.Detentions.Remove(item);
            result = true;
          }

          // The break ends the loop right after Remove, so the collection is not enumerated after
          // it changes.
          break;
        }
      }

      foreach (KeyValuePair<Character, Telmero.Reprimand.Reprimand> itemReprimand in _reprimands)
      {
        if (itemReprimand.Key != detention.Character)
        {
          ActionScheduleDay currentDaySchedule = Repository.Game.ActionScheduler.GetDaySchedule(itemReprimand.Key, Repository.Game.NowDateTime);
          ActionEx action = currentDaySchedule.EveningAction.Action;
          if (action is SpecialActionDetentionEx)
          {
            List<Detention> detentions = itemReprimand.Value.GetDetentions(Repository.Game.NowDateTime.Date.DayOfWeek);
            if (detentions.Count > 0 && detentions[0].Instructor == detention.Instructor)
            {
              Repository.Game.RelationshipSystem.ExpandRelationshipLevel(detention.Character, itemReprimand.Key, 1);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Does not clear the hall session. Each lowest-class skill gets a coin flip: either a skill
    /// step or one study level in the class that teaches it.
    /// </summary>
    public bool TryAttendHallSession(Character character, IPerksEffectsWrapper perksEffectsWrapper)
    {
      if (character == null || !IsCharacterHallSession(character))
      {
        return false;
      }

      IList<Skill> skills = Repository.Game.SkillSystem.GetLowestClassSkills(character);
      foreach (Skill skill in skills)
      {
        if (RandomGenerator.Next(2) == 1)
        {
          Repository.Game.SkillSystem.ExpandStep(Repository.Game.SystemObjects.DeusExMachina, character, skill, 1, perksEffectsWrapper);
        }
        else
        {
          Repository.Game.ExamSystem.StudySystem.ExpandStudyLevel(Repository.Game.SystemObjects.DeusExMachina, character, GetClazzBySkill(skill), 1, perksEffectsWrapper);
        }
      }

      return true;
    }

    /// <summary>
    /// Scores the hearing as quiz results plus Rhetoric power plus the summed instructor
    /// relationships, minus weighted grades. A score of zero or more acquits the character. For
    /// example, results First and Failure give 0; Rhetoric power 7 and relationships summing to -3
    /// bring it to 4. Academic Grade1 2 and Conduct Grade2 1 subtract 2 and 3, for a final -1, so
    /// the character is expelled.
    /// </summary>
    public void MakePraetextaCourt(Character character)
    {
      if (character == null || !IsCharacterPraetextaCourt(character))
      {
        return;
      }

      int intelligence = 0;
      foreach (Clazz clazz in character.StudyClasses)
      {
        ExamResult examResult = Repository.Game.ExamSystem.Quiz(character, clazz);
        // A Lower Second changes nothing; any result not listed leaves the score unchanged.
        if (examResult == ExamResult.Failure)
        {
          intelligence = intelligence - 10;
        }
        else if (examResult == ExamResult.Third)
        {
          intelligence = intelligence - 5;
        }
        else if (examResult == ExamResult.UpperSecond)
        {
          intelligence = intelligence + 5;
        }
        else if (examResult == ExamResult.First)
        {
          intelligence = intelligence + 10;
        }
      }

      int skillWeight = 0;
      foreach (ActorSkill actorSkill in Repository.Game.StatisticSystem.GetEntityStatistic(character).GetValues(StatisticKey.Skills))
      {
        if (actorSkill.Skill.Name == "Rhetoric")
        {
          // Only the first skill named Rhetoric counts; without it the weight stays 0.
          skillWeight = Repository.Game.RollSystem.Power(character, actorSkill, AttributeType.Intelligence);
          break;
        }
      }

      int relationLevel = 0;
      foreach (Instructor instructor in Repository.Game.RelationshipSystem.GetInstructors(character))
      {
        relationLevel += Repository.Game.RelationshipSystem.GetRelationshipLevel(character, instructor);
      }

      int disc = 0;
      Telmero.Reprimand.Reprimand reprimand = GetReprimand(character);
      if (reprimand != null)
      {
        // Each Grade1 costs 1 point, each Grade2 costs 3 and each Grade3 costs 6.
        disc -= reprimand.Academic.Grade1;
        disc -= reprimand.Conduct.Grade1;
        disc -= reprimand.Academic.Grade2 * 3;
        disc -= reprimand.Conduct.Grade2 * 3;
        disc -= reprimand.Academic.Grade3 * 6;
        disc -= reprimand.Conduct.Grade3 * 6;
      }

      int result = intelligence + skillWeight + relationLevel + disc;
      if (result >= 0)
      {
        // On acquittal, instructors at relationship -9 or -10 are raised to -8. This takes them
        // out of the sets that ReprimandLowRelationship rolls against.
        foreach (Instructor instructor in Repository.Game.RelationshipSystem.GetInstructors(character, -9))
        {
          Repository.Game.RelationshipSystem.SetRelationshipLevel(character, instructor, -8);
        }

        foreach (Instructor instructor in Repository.Game.RelationshipSystem.GetInstructors(character, -10))
        {
          Repository.Game.RelationshipSystem.SetRelationshipLevel(character, instructor, -8);
        }

        _expulsion[character] = true;

        if (character is Player)
        {
          Repository.Game.StorySystem.StartCourtSuccessStory();
        }

        _praetextaCourt.Remove(character);
        if (_reprimands.ContainsKey(character))
        {
          reprimand = _reprimands[character];
          reprimand.HallSession = null;
          // The grades themselves are kept; only the hall session and detentions are wiped.
          reprimand.Detentions.Clear();
        }
      }
      else
      {
        // ExpulseCharacter acts only on the player, so another character who loses stays in the
        // court list.
        ExpulseCharacter(character);
      }
    }

    /// <summary>
    /// Drops every trace of a removed character and disposes its reprimand record.
    /// </summary>
    public override void CleanoutObject(object cleanoutObject)
    {
      if (cleanoutObject is Character)
      {
        Character character = (Character)cleanoutObject;
        _praetextaCourt.Remove(character);
        Telmero.Reprimand.Reprimand reprimand;
        if (_reprimands.TryGetValue(character, out reprimand))
        {
          _reprimands.Remove(character);
          reprimand.Dispose();
        }

        _expulsion.Remove(character);
      }
    }

    /// <summary>
    /// The write order here (base data, reprimand dictionary, court list, then count-prefixed
    /// expulsion pairs) is the order LoadFromStream reads.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);

      PersistEntitySerializer.WriteDictionary(_reprimands, stream);
      PersistEntitySerializer.WritePersistEntityList(_praetextaCourt, stream);

      PersistEntitySerializer.WriteInt32(_expulsion.Count, stream);
      foreach (KeyValuePair<Character, bool> expulsion in _expulsion)
      {
        PersistEntitySerializer.WritePersistEntity(expulsion.Key, stream);
        PersistEntitySerializer.WriteBoolean(expulsion.Value, stream);
      }
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);

      PersistEntitySerializer.ReadDictionary(_reprimands, stream);
      // Replaces the court list outright; the expulsion map is cleared before refilling.
      _praetextaCourt = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);

      _expulsion.Clear();
      int expulsionCount = PersistEntitySerializer.ReadInt32(stream);
      for (int i = 0; i < expulsionCount; i++)
      {
        Character character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        bool result = PersistEntitySerializer.ReadBoolean(stream);
        _expulsion[character] = result;
      }
    }

    /// <summary>
    /// Returns the first class whose ClassSkill is the given skill, or null when no class teaches
    /// it.
    /// </summary>
    private Clazz GetClazzBySkill(Skill skill)
    {
      foreach (Clazz clazz in Repository.GetList<Clazz>())
      {
        if (clazz.ClassSkill == skill)
        {
          return clazz;
        }
      }

      return null;
    }

    /// <summary>
    /// Each lowest-class skill is quizzed; a result at or below LowerSecond in the enum's ordering
    /// clears the hall session. Later quizzes still run after it is cleared.
    /// </summary>
    private void TryExcuseFromHallSession(Character character)
    {
      if (character == null)
      {
        return;
      }

      IList<Skill> skills = Repository.Game.SkillSystem.GetLowestClassSkills(character);
      foreach (Skill skill in skills)
      {
        ExamResult examResult = Repository.Game.ExamSystem.Quiz(character, GetClazzBySkill(skill));
        if (examResult <= ExamResult.LowerSecond)
        {
          GetReprimand(character).HallSession = null;
        }
      }
    }

    /// <summary>
    /// Picks a random skill from the instructor's detention skills. A character lacking the skill
    /// is informed of it and given it at level 0, then gains one step before the quiz decides. An
    /// instructor with no detention skills excuses automatically.
    /// </summary>
    private bool IsCharacterExcuseFromDetention(Detention detention, IPerksEffectsWrapper perksEffectsWrapper)
    {
      IList<Skill> skills = detention.Instructor.DetentionSkills;
      if (skills.Count > 0)
      {
        Skill skill = skills[RandomGenerator.Next(skills.Count)];
        if (Repository.Game.SkillSystem.GetActorSkill(detention.Character, skill) == null)
        {
          Repository.Game.InformationSystem.Inform(detention.Character, detention.Character, skill);
          Repository.Game.SkillSystem.AddSkill(detention.Character, detention.Character, skill, 0, null);
        }

        Repository.Game.SkillSystem.ExpandStep(Repository.Game.SystemObjects.DeusExMachina, detention.Character, skill, 1, perksEffectsWrapper);

        return Repository.Game.ExamSystem.QuizDetentionSkill(detention.Character, skill);
      }

      return true;
    }

    /// <summary>
    /// Called on the last day of the month; what a reset clears is decided by
    /// Reprimand.ResetConduct.
    /// </summary>
    private void ResetConductLevels()
    {
      foreach (Telmero.Reprimand.Reprimand reprimand in _reprimands.Values)
      {
        reprimand.ResetConduct();
      }
    }

    /// <summary>
    /// Only the player is handled: the failure story plays, the story ends, a new game is
    /// requested, and the player is cleaned out and marked destroyed.
    /// </summary>
    private void ExpulseCharacter(Character character)
    {
      if (character == Repository.Game.SystemObjects.Player)
      {
        Repository.Game.StorySystem.StartCourtFailureStory();
        Repository.Game.StorySystem.End();
        CommandDispatcher.Instance.SendCommand(null, new Command() { CommandKey = CommandEnum.NewGame });
        CleanoutObject(character);

        character.IsDestroyed = true;
      }
    }

    /// <summary>
    /// The grades are captured before IncreaseLevel so that any change can be detected. Any grade
    /// change confiscates illegal items from the backpack and paperdoll into the records room. A
    /// change in Grade3 also empties illegal items from the wardrobe.
    /// </summary>
    private void IncreaseLevelOfPart(Character character, Instructor instructor, ReprimandPart part, int magnitude)
    {
      int previousGrade1 = part.Grade1;
      int previousGrade2 = part.Grade2;
      int previousGrade3 = part.Grade3;

      part.IncreaseLevel(magnitude, instructor);

      Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(character);
      if (previousGrade1 != part.Grade1 || previousGrade2 != part.Grade2 || previousGrade3 != part.Grade3)
      {
        // Iterates over a copy because items are removed from the live collection inside the loop.
        foreach (ItemInstance itemInstance in new List<ItemInstance>(inventory.Backpack))
        {
          if (itemInstance.Illegal)
          {
            inventory.RemoveItemFromBackpack(itemInstance);
            Repository.Game.SystemObjects.RecordsRoom.Items.Add(itemInstance);
          }
        }

        foreach (ItemInstance itemInstance in new List<ItemInstance>(inventory.Paperdoll))
        {
          if (itemInstance.Illegal)
          {
            inventory.RemoveItemFromPaperdoll(itemInstance);
            Repository.Game.SystemObjects.RecordsRoom.Items.Add(itemInstance);
          }
        }
      }

      if (previousGrade3 != part.Grade3)
      {
        foreach (ItemInstance itemInstance in new List<ItemInstance>(inventory.Wardrobe))
        {
          if (itemInstance.Illegal)
          {
            inventory.RemoveItemFromWardrobe(itemInstance);
            Repository.Game.SystemObjects.RecordsRoom.Items.Add(itemInstance);
          }
        }
      }

      // Runs after every increase, even when no grade changed.
      ExpulseByAlreadyPraetextaCourt(part, character);
    }

    private void ExpulseByAlreadyPraetextaCourt(ReprimandPart part, Character character)
    {
      if (!_expulsion.ContainsKey(character))
      {
        return;
      }

      if (part.Grade2 > 0 || part.Grade3 > 0)
      {
        ExpulseCharacter(character);
      }
    }

    /// <summary>
    /// A part already at full level sends the character to court and counts as reprimanded without
    /// raising grades. Conduct reprimands can be avoided by a good relationship: the escape percent
    /// is 5 times the level at magnitude 1 or less, 2.5 times at 2, and 1 times at 3 or more. For
    /// example, level 4 at magnitude 1 gives a 20% chance of returning false.
    /// </summary>
    private bool Reprimand(Character character, Instructor instructor, ReprimandPart part, int magnitude)
    {
      if (character == null)
      {
        return false;
      }

      if (part.IsFullLevel)
      {
        PraetextaCourt(character);
        return true;
      }

      if (instructor == null)
      {
        instructor = (Instructor)RootDB.GetRandomObject(Repository.Game.RootDB.GetList(typeof(Instructor)));
      }

      if (!part.IsAcademic)
      {
        int relationLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(character, instructor);
        if (relationLevel > 0)
        {
          double percent = 0;
          if (magnitude >= 3)
          {
            percent = relationLevel;
          }
          else if (magnitude == 2)
          {
            percent = relationLevel * 2.5;
          }
          else if (magnitude <= 1)
          {
            percent = relationLevel * 5;
          }

          if (RandomGenerator.NextDouble() < percent / 100)
          {
            return false;
          }
        }
      }

      IncreaseLevelOfPart(character, instructor, part, magnitude);
      return true;
    }

    /// <summary>
    /// Adds 3 percent per instructor at relationship -9 and 6 per instructor at -10; two at -9 and
    /// one at -10 give 12. The &amp;&amp; binds before ||, so a total of 100 or more reprimands
    /// without a roll. The reprimanding instructor is drawn at random from both groups.
    /// </summary>
    private void ReprimandLowRelationship(Character character)
    {
      int chance;
      List<Instructor> instructors = Repository.Game.RelationshipSystem.GetInstructors(character, -9);
      chance = instructors.Count * 3;

      List<Instructor> hates = Repository.Game.RelationshipSystem.GetInstructors(character, -10);
      chance += hates.Count * 6;

      if (chance > 0 && ChanceGenerator.ChanceLessRealized(chance) || chance >= 100)
      {
        Telmero.Reprimand.Reprimand reprimand = GetReprimand(character);
        if (reprimand.Conduct.IsFullLevel)
        {
          PraetextaCourt(character);
        }
        else
        {
          List<Instructor> allHatersList = new List<Instructor>();
          allHatersList.AddRange(instructors);
          allHatersList.AddRange(hates);
          IncreaseLevelOfPart(character, (Instructor)RootDB.GetRandomObject(allHatersList), reprimand.Conduct, 1);
        }
      }
    }

    private bool IsDetention(Telmero.Reprimand.Reprimand reprimand)
    {
      return reprimand.Detentions.Count > 0;
    }

    private bool IsHallSession(Telmero.Reprimand.Reprimand reprimand)
    {
      return reprimand.HallSession != null;
    }

    private void PraetextaCourt(Character character)
    {
      if (!_praetextaCourt.Contains(character))
      {
        _praetextaCourt.Add(character);
      }
    }
  }
}

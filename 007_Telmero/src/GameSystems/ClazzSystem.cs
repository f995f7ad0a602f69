/*
 * Keeps two pieces of state: a per-class calendar of the days each class skill is taught, and a
 * running count of absences per character. Initialize builds the calendar from each class skill's
 * calendar date, shifted by a random number of days within its variance and kept off Friday,
 * Saturday and Sunday. SaveToStream and LoadFromStream write and read both dictionaries in the
 * same fixed order. InitializeCharacter tops a character's study classes up to six, and
 * ObtainClazzSkill looks up today's morning key to grant the skills taught that day.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Feedback;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
	[Serializable]
	public class ClazzSystem : BaseSystem
	{
		/// <summary>
		/// Class to day to skills taught that day. Lookups depend on GeneralTime equality, so keys
		/// must match the stored phase exactly.
		/// </summary>
		private readonly Dictionary<Clazz, Dictionary<GeneralTime, List<Skill>>> _clazzSkillCalendar =
			new Dictionary<Clazz, Dictionary<GeneralTime, List<Skill>>>();
		/// <summary>
		/// Absence count per character. It only grows and is saved with the system.
		/// </summary>
		private readonly Dictionary<Character, int> _absences = new Dictionary<Character, int>();

		public override void Initialize()
		{
			foreach (Clazz clazz in Repository.GetList(typeof (Clazz)))
			{
				// A class already in the calendar keeps its dictionary, and its skills are
				// appended to it.
				if (!_clazzSkillCalendar.ContainsKey(clazz))
					_clazzSkillCalendar[clazz] = new Dictionary<GeneralTime, List<Skill>>();
				foreach (ClazzSkill clazzSkill in clazz.Skills)
				{
					GeneralTime day = GetClazzSkillDay(clazzSkill);
					if (day != null)
					{
						if (!_clazzSkillCalendar[clazz].ContainsKey(day))
							_clazzSkillCalendar[clazz][day] = new List<Skill>();
						_clazzSkillCalendar[clazz][day].Add(clazzSkill.Skill);
					}
				}
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Absences are written first, then the calendar. LoadFromStream reads them in this
			// same order.
			PersistEntitySerializer.WriteInt32(_absences.Count, stream);
			foreach (KeyValuePair<Character, int> kvp in _absences)
			{
				PersistEntitySerializer.WritePersistEntity(kvp.Key, stream);
				PersistEntitySerializer.WriteInt32(kvp.Value, stream);
			}
			PersistEntitySerializer.WriteInt32(_clazzSkillCalendar.Count, stream);
			foreach (KeyValuePair<Clazz, Dictionary<GeneralTime, List<Skill>>> kvp1 in _clazzSkillCalendar)
			{
				PersistEntitySerializer.WritePersistEntity(kvp1.Key, stream);
				PersistEntitySerializer.WriteInt32(kvp1.Value.Count, stream);
				foreach (var kvp2 in kvp1.Value)
				{
					// Each day key writes itself. It is read back through a new GeneralTime's
					// LoadFromStream.
					kvp2.Key.SaveToStream(stream);
					PersistEntitySerializer.WritePersistEntityList<Skill>(kvp2.Value, stream);
				}
			}
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Both dictionaries are cleared before reading, so the loaded data replaces the
			// current state instead of merging with it.
			_absences.Clear();
			int count = PersistEntitySerializer.ReadInt32(stream);
			{
				for (int i = 0; i < count; i++)
				{
					Character character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
					int value = PersistEntitySerializer.ReadInt32(stream);
					_absences[character] = value;
				}
			}
			_clazzSkillCalendar.Clear();
			count = PersistEntitySerializer.ReadInt32(stream);
			for (int i = 0; i < count; i++)
			{
				Clazz clazz = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
				Dictionary<GeneralTime, List<Skill>> dictionary = new Dictionary<GeneralTime, List<Skill>>();
				_clazzSkillCalendar[clazz] = dictionary;
				int skillCount = PersistEntitySerializer.ReadInt32(stream);
				for (int sc = 0; sc < skillCount; sc++)
				{
					GeneralTime time = new GeneralTime();
					time.LoadFromStream(stream);
					List<Skill> skillList = PersistEntitySerializer.ReadPersistEntityList<Skill>(stream);
					dictionary[time] = skillList;
				}
			}
		}

		public void InitializeCharacter(Character character)
		{
			if (character == null)
				return;
			// Sources are tried in priority order: the college's classes, then the character's own
			// Clazzes, then all classes. Each pass only fills the free slots up to six, so with
			// four classes already held, at most two are added from the college.
			if (character.College != null)
				AddClassesFromCollection(character, character.College.Classes);
			AddClassesFromCollection(character, character.Clazzes);
			AddClassesFromCollection(character, Repository.GetList(typeof (Clazz)));
			// Skills are initialized for every study class, including any the character already
			// had.
			AddSkillsFromClassesToCharacter(character, character.StudyClasses);
		}

		public void MakeAbsence(Character character)
		{
			// An ill character's missed class is not counted and brings no reprimand.
			if (character == null || character.IsIll)
				return;
			if (!_absences.ContainsKey(character))
				_absences[character] = 0;
			_absences[character]++;
			AbsenceReprimand(character);
		}

		public int GetAbsenceCount(Character character)
		{
			if (character == null)
				return 0;
			// Even a plain query stores a zero entry, which is then saved with the system.
			if (!_absences.ContainsKey(character))
				_absences[character] = 0;
			return _absences[character];
		}

		public void ObtainClazzSkill(Character character, Clazz studyClass, SpecialActionAttendClassEx attendClassEx)
		{
			if (character == null)
				return;
			// Built in the morning so it matches the phase used in the calendar keys.
			GeneralTime currentDate = new GeneralTime(Repository.Game.DateAndTimeSystem.CurrentDateTime.Year,
			                                          Repository.Game.DateAndTimeSystem.CurrentDateTime.Date, PhaseAM.Morning);
			Dictionary<GeneralTime, List<Skill>> timeSkills;
			if (_clazzSkillCalendar.TryGetValue(studyClass, out timeSkills))
			{
				List<Skill> skills;
				// On a lesson day, each listed skill advances one step, and the perk effects
				// gathered on attendClassEx are handed over. When there is no lesson, an empty
				// list is handed over instead.
				if (timeSkills.TryGetValue(currentDate, out skills))
				{
					foreach (Skill skill in skills)
						Repository.Game.SkillSystem.ExpandStep(Repository.Game.SystemObjects.DeusExMachina, character, skill, 1, attendClassEx);
					attendClassEx.SetPerksEffects(studyClass, attendClassEx.PerkEffects);
					attendClassEx.PerkEffects.Clear();
					return;
				}
				attendClassEx.SetPerksEffects(studyClass, new List<EffectEx>());
				return;
			}
			attendClassEx.SetPerksEffects(studyClass, new List<EffectEx>());
		}

		private void AbsenceReprimand(Character character)
		{
			if (_absences[character] > 0)
			{
				// The chance passed is the absence count itself, so the third absence passes a
				// chance of 3.
				int chance = _absences[character];
				if (ChanceGenerator.ChanceLessOrEqualRealized(chance))
				{
					// Feedback is only sent when the reprimand call returns true and the character
					// is a Player.
					if (Repository.Game.ReprimandSystem.ReprimandConduct(character, null, 1))
					{
						if (character is Player)
						{
							FeedbackRecord record =
									FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.SkippingClass);
							Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(record);
						}
					}
				}
			}
		}

		private GeneralTime GetClazzSkillDay(ClazzSkill clazzSkill)
		{
			return GetClazzSkillDay(clazzSkill.SkillCalendar, clazzSkill.Variance);
		}

		/// <summary>
		/// Candidates are the 2*variance+1 days centered on the calendar date, minus Fridays and
		/// weekends, and one is picked at random. With variance 1 on a Thursday, the window is Wed,
		/// Thu and Fri, so Wed or Thu is picked. If no candidate remains, the last day checked is
		/// moved forward until it is Monday to Thursday. With variance 0 on a Saturday, that gives
		/// the next Monday.
		/// </summary>
		private GeneralTime GetClazzSkillDay(DateAM dateAM, int variance)
		{
			List<GeneralTime> generalTimes = new List<GeneralTime>();
			GeneralTime start = DateAndTimeHelper.GetGeneralTime(dateAM).AddDays(-variance);
			GeneralTime result = new GeneralTime(start);
			for (int i = 0; i <= 2 * variance; i++)
			{
				result = start.AddDays(i);
				if (result.Date.DayOfWeek != DayOfWeekAM.Sunday && result.Date.DayOfWeek != DayOfWeekAM.Saturday &&
						result.Date.DayOfWeek != DayOfWeekAM.Friday)
					generalTimes.Add(result);
			}
			if (generalTimes.Count == 0)
			{
				while (result.Date.DayOfWeek == DayOfWeekAM.Sunday || result.Date.DayOfWeek == DayOfWeekAM.Saturday ||
							 result.Date.DayOfWeek == DayOfWeekAM.Friday)
					result = result.AddDays(1);
				generalTimes.Add(result);
			}
			return generalTimes[RandomGenerator.Next(generalTimes.Count)];
		}

		private void AddClassesFromCollection(Character character, System.Collections.IEnumerable classes)
		{
			// Six is the study-class cap, and nothing is added once it is reached.
			if (character.StudyClasses.Count < 6)
			{
				List<Clazz> clazzes = GetPossibleClasses(character, classes);
				AddClasses(character, clazzes, 6 - character.StudyClasses.Count);
			}
		}

		private List<Clazz> GetPossibleClasses(Character character, System.Collections.IEnumerable classes)
		{
			List<Clazz> result = new List<Clazz>();

			foreach (Clazz clazz in classes)
			{
				if (!character.StudyClasses.Contains(clazz))
					result.Add(clazz);
			}

			return result;
		}

		private void CompressCollection(IList<Clazz> classes, int count)
		{
			// Classes are dropped at random until exactly count remain, so the classes kept are a
			// random subset.
			while (classes.Count > count)
				classes.RemoveAt(RandomGenerator.Next(0, classes.Count));
		}

		private void AddClasses(Character character, IList<Clazz> classes, int count)
		{
			if (classes.Count > count)
				CompressCollection(classes, count);
			foreach (Clazz clazz in classes)
			{
				if (clazz != null)
					AddClass(character, clazz);
			}
		}

		private void AddClass(Character character, Clazz clazz)
		{
			// The link is kept on both sides, the class on the character and the character on the
			// class, without duplicates.
			if (!character.StudyClasses.Contains(clazz))
				character.StudyClasses.Add(clazz);
			if (!clazz.Characters.Contains(character))
				clazz.Characters.Add(character);
		}

		private void AddSkillsFromClassesToCharacter(Character character, IEnumerable<Clazz> classes)
		{
			foreach (Clazz clazz in classes)
			{
				// Class skills are set up through the skill system for each class passed in.
				Repository.Game.SkillSystem.InitializeClassSkill(character, clazz);
			}
		}
	}
}

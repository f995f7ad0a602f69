/*
 * Holds an actor's level data for one skill and, for parent skills, derives a level from the
 * children's statistics. The child actor skills come from the skill system and are sorted by
 * descending SkillLevel statistic. The top three are kept and the lowest of them is taken; fewer
 * than three children give 0. UpdateLevel stores that value clamped between LevelMinimum and a
 * fixed maximum of 99. GetUpdatedLevel returns the clamped value without changing Level, and
 * CalculateParentLevel and CalculateParentMaximum return the unclamped values. Persistence writes
 * the five scalars, then the actor and the skill, and loading reads them in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Telmero.Storage;
using Telmero.Statistic;


namespace ContentModel
{
	[Serializable]
	public class ActorSkill : PersistEntity
	{
		/// <summary>
		/// This is the number of top-ranked children whose minimum sets a parent's level, so a
		/// parent needs at least this many children to get a nonzero value.
		/// </summary>
		private const int SubSkillNumber = 3;

		private AttributedActor _actor;
		private Skill _skill;
		private int _level;
		private int _levelMaximum;
		private int _levelMinimum;
		private int _step;
		private bool _isModifiable;

		public AttributedActor Actor
		{
			get { return _actor; }
			set { _actor = value; }
		}
		public Skill Skill
		{
			get { return _skill; }
			set { _skill = value; }
		}
		public int Level
		{
			get { return _level; }
			set { _level = value; }
		}
		public int LevelMaximum
		{
			get { return _levelMaximum; }
			set { _levelMaximum = value; }
		}
		public int LevelMinimum
		{
			get { return _levelMinimum; }
			set { _levelMinimum = value; }
		}
		public int Step
		{
			get { return _step; }
			set { _step = value; }
		}
		public bool IsModifiable
		{
			get { return _isModifiable; }
			set { _isModifiable = value; }
		}

		protected override string GetDisplayName()
		{
			// Reads the name from the skill, so Skill must be set before the display name is
			// requested.
			return Skill.GameDisplayName;
		}

		public void UpdateLevel()
		{
			// A non-parent skill keeps its stored level untouched.
			if (!Skill.IsParent) { return; }

			List<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetChildActorSkills(_actor, _skill);
			actorSkills.Sort(new ActorSkillComparer());

			if (actorSkills.Count >= SubSkillNumber)
			{
				// Example: children at 40, 25, 30 and 10 sort to 40, 30, 25, 10. The first three
				// give a minimum of 25.
				_level = GetMinimumLevel(actorSkills.GetRange(0, SubSkillNumber));
			}
			else
			{
				_level = 0;
			}

			// Now the maximum value is a constant.
			_levelMaximum = 99;

			// The upper clamp runs before the lower one, so a LevelMinimum above 99 wins over the
			// maximum.
			if (_level > _levelMaximum) { _level = _levelMaximum; }

			if (_level < _levelMinimum) { _level = _levelMinimum; }
		}

		public int GetUpdatedLevel()
		{
			// Returns int.MaxValue for a non-parent skill, which marks "no derived level" rather
			// than a real level.
			if (!Skill.IsParent) { return int.MaxValue; }

			int resultLevel = _level;
			List<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetChildActorSkills(_actor, _skill);
			actorSkills.Sort(new ActorSkillComparer());

			if (actorSkills.Count >= SubSkillNumber)
			{
				resultLevel = GetMinimumLevel(actorSkills.GetRange(0, SubSkillNumber));
			}
			else
			{
				resultLevel = 0;
			}

			// Now the maximum value is a constant.
			_levelMaximum = 99;

			if (resultLevel > _levelMaximum) { resultLevel = _levelMaximum; }

			if (resultLevel < _levelMinimum) { resultLevel = _levelMinimum; }

			return resultLevel;
		}

		/// <summary>
		/// Returns 0 for a null or empty list. Otherwise it returns the smallest SkillLevel
		/// statistic; the int.MaxValue seed is always replaced by the first element.
		/// </summary>
		private int GetMinimumLevel(List<ActorSkill> actorSkills)
		{
			if (actorSkills == null || actorSkills.Count == 0) { return 0; }
			int min = int.MaxValue;

			for (int i = 0; i < actorSkills.Count; i++)
			{
				int tmp = Repository.Game.StatisticSystem.GetEntityValue(actorSkills[i], StatisticKey.SkillLevel);
				if (tmp < min) { min = tmp; }
			}

			return min;
		}

		/// <summary>
		/// Works the same way as GetMinimumLevel, but over the SkillLevelMaximum statistic.
		/// </summary>
		private int GetMinimumMaximum(List<ActorSkill> actorSkills)
		{
			if (actorSkills == null || actorSkills.Count == 0) { return 0; }
			int min = int.MaxValue;

			for (int i = 0; i < actorSkills.Count; i++)
			{
				int tmp = Repository.Game.StatisticSystem.GetEntityValue(actorSkills[i], StatisticKey.SkillLevelMaximum);
				if (tmp < min) { min = tmp; }
			}

			return min;
		}

		/// <summary>
		/// The write order here must match LoadFromStream field for field.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_level, stream);
			PersistEntitySerializer.WriteInt32(_levelMaximum, stream);
			PersistEntitySerializer.WriteInt32(_levelMinimum, stream);
			PersistEntitySerializer.WriteInt32(_step, stream);
			PersistEntitySerializer.WriteBoolean(_isModifiable, stream);
			PersistEntitySerializer.WritePersistEntity(_actor, stream);
			PersistEntitySerializer.WritePersistEntity(_skill, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_level = PersistEntitySerializer.ReadInt32(stream);
			_levelMaximum = PersistEntitySerializer.ReadInt32(stream);
			_levelMinimum = PersistEntitySerializer.ReadInt32(stream);
			_step = PersistEntitySerializer.ReadInt32(stream);
			_isModifiable = PersistEntitySerializer.ReadBoolean(stream);
			_actor = PersistEntitySerializer.ReadPersistEntity<AttributedActor>(stream);
			_skill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
		}

		public override string DebuggerDisplayName
		{
			// Dereferences both the actor and the skill, so it needs both to be non-null.
			get { return string.Format("{0}, Skill: {1}", _actor.GameDisplayName, _skill.GameDisplayName); }
		}

		/// <summary>
		/// Compares y against x, so List.Sort puts the highest SkillLevel first. Each comparison
		/// makes two statistic-system lookups.
		/// </summary>
		private class ActorSkillComparer : IComparer<ActorSkill>
		{
			public int Compare(ActorSkill x, ActorSkill y)
			{
				int xLevel = Repository.Game.StatisticSystem.
					GetEntityValue(x, StatisticKey.SkillLevel);
				return Repository.Game.StatisticSystem.
					GetEntityValue(y, StatisticKey.SkillLevel).CompareTo(xLevel);
			}
		}

		/// <summary>
		/// Uses the same reversed comparison as ActorSkillComparer, but on SkillLevelMaximum,
		/// giving a descending order by maximum.
		/// </summary>
		private class ActorSkillMaximumComparer : IComparer<ActorSkill>
		{
			public int Compare(ActorSkill x, ActorSkill y)
			{
				int xMaximum = Repository.Game.StatisticSystem.
					GetEntityValue(x, StatisticKey.SkillLevelMaximum);
				return Repository.Game.StatisticSystem.
					GetEntityValue(y, StatisticKey.SkillLevelMaximum).CompareTo(xMaximum);
			}
		}


		/// <summary>
		/// Uses the same top-three minimum as UpdateLevel, but returns 0 for a non-parent skill and
		/// applies no clamping or state change.
		/// </summary>
		public int CalculateParentLevel()
		{
			if (!_skill.IsParent) { return 0; }

			List<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetChildActorSkills(_actor, _skill);
			actorSkills.Sort(new ActorSkillComparer());

			if (actorSkills.Count >= SubSkillNumber)
			{
				return GetMinimumLevel(actorSkills.GetRange(0, SubSkillNumber));
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Ranks the children by their maximum and returns the lowest maximum among the top three,
		/// or 0 when there are fewer than three children or the skill is not a parent.
		/// </summary>
		public int CalculateParentMaximum()
		{
			if (!_skill.IsParent) { return 0; }

			List<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetChildActorSkills(_actor, _skill);
			actorSkills.Sort(new ActorSkillMaximumComparer());

			if (actorSkills.Count >= SubSkillNumber)
			{
				return GetMinimumMaximum(actorSkills.GetRange(0, SubSkillNumber));
			}
			else
			{
				return 0;
			}
		}
	}
}

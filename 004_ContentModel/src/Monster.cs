/*
 * Holds a monster's type, template Guid, memory and four lists, and persists them after the
 * AttributedActor fields. Every reference is written as a Guid and resolved on load through
 * PersistentRepository. Referenced objects must therefore already be in its Objects, or they read
 * back as null. The list getters create empty lists on first access.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Monster of a monster type, with its abilities, skills and gift preferences. TemplateGuid is
	/// the Guid of the template the monster system keeps for it, from which copies are spawned.
	/// </summary>
	[SerializableAttribute]
	public class Monster : AttributedActor
	{
		private MonsterType							_monsterType;
		/// <summary>
		/// This is a plain Guid, not a reference. It is written and read with WriteGuid and
		/// ReadGuid, with no repository lookup, so it keeps its value even when no object has that
		/// Guid.
		/// </summary>
		private Guid								_templateGuid;
		private Memory								_memory;
		private IList<Ability>						_abilities;
		private IList<MonsterSkill>					_skills;
		private IList<GiftPreference>				_giftPreferences;
		private IList<RumorDescription>				_rumorDescriptions;

		public virtual MonsterType MonsterType
		{
			get { return _monsterType; }
			set { _monsterType = value; }
		}

		public virtual Guid TemplateGuid
		{
			get { return _templateGuid; }
			set { _templateGuid = value; }
		}

		public virtual Memory Memory
		{
			get { return _memory; }
			set { _memory = value; }
		}

		public virtual IList<Ability> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<Ability>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		public virtual IList<MonsterSkill> Skills
		{
			get
			{
				if (_skills == null)
				{
					_skills = new List<MonsterSkill>();
				}
				return _skills;
			}
			set { _skills = value; }
		}

		public virtual IList<GiftPreference> GiftPreferences
		{
			get
			{
				if (_giftPreferences == null)
				{
					_giftPreferences = new List<GiftPreference>();
				}
				return _giftPreferences;
			}
			set { _giftPreferences = value; }
		}

		public virtual IList<RumorDescription> RumorDescriptions
		{
			get
			{
				if (_rumorDescriptions == null)
				{
					_rumorDescriptions = new List<RumorDescription>();
				}
				return _rumorDescriptions;
			}
			set { _rumorDescriptions = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// These writes must follow exactly the order of the reads in LoadFromStream, since the
			// stream has no field markers. A field added in one method and not at the same spot in
			// the other misreads everything after it.
			PersistEntitySerializer.WritePersistEntity(_monsterType, stream);
			PersistEntitySerializer.WriteGuid(_templateGuid, stream);
			PersistEntitySerializer.WritePersistEntity(_memory, stream);
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntityList<MonsterSkill>(_skills, stream);
			PersistEntitySerializer.WritePersistEntityList<GiftPreference>(_giftPreferences, stream);
			PersistEntitySerializer.WritePersistEntityList<RumorDescription>(_rumorDescriptions, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_monsterType = PersistEntitySerializer.ReadPersistEntity<MonsterType>(stream);
			_templateGuid = PersistEntitySerializer.ReadGuid(stream);
			_memory = PersistEntitySerializer.ReadPersistEntity<Memory>(stream);
			// List elements whose Guid is not in the repository are dropped, so a list can come
			// back shorter than it was saved. A list saved as null comes back null, and its getter
			// then replaces it with an empty list.
			_abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
			_skills = PersistEntitySerializer.ReadPersistEntityList<MonsterSkill>(stream);
			_giftPreferences = PersistEntitySerializer.ReadPersistEntityList<GiftPreference>(stream);
			_rumorDescriptions = PersistEntitySerializer.ReadPersistEntityList<RumorDescription>(stream);
		}
	}
}

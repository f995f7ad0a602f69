/*
 * Holds a character's names, status numbers, college and clique links, familiar, and several lists
 * of classes, abilities, actions, spells, skills and items, and persists them all after the base
 * actor data. The list properties create an empty list the first time they are read, so game code
 * can add entries straight away. Display names are built from the first name and surname, and fall
 * back to the base name when both are empty. SaveToStream and LoadFromStream walk the same
 * nineteen fields in the same order, and that order is the stream format.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Person of the game world with a first name and a surname; the player, students and
	/// instructors are characters. Holds college, clique, familiar, classes and known abilities.
	/// </summary>
	[SerializableAttribute]
	public class Character : PersonalizedActor
	{
		private string								_firstName;
		private string								_surname;
		private bool								_isIll;
		private int									_initiative;
		private int									_glory;
		private int									_parentalApproval;
		private College								_college;
		private Clique								_clique;
		private IList<CliqueName>					_cliqueNames;
		private Familiar							_familiar;
		private IList<Clazz>						_clazzes;
		/// <summary>
		/// StudyClasses, MorningStudyClasses and AfternoonStudyClasses are separate lists of the
		/// same type as Clazzes, and nothing here keeps them in step with each other or with
		/// Clazzes.
		/// </summary>
		private IList<Clazz>						_studyClasses;
		private IList<Clazz>						_morningStudyClasses;
		private IList<Clazz>						_afternoonStudyClasses;
		private IList<Ability>						_abilities;
		private IList<Action>						_actions;
		private IList<Spell>						_spells;
		/// <summary>
		/// Character skills are kept as MonsterSkill entries, the same type the stream methods
		/// below read and write for this list.
		/// </summary>
		private IList<MonsterSkill>					_skills;
		private IList<ItemInstance>					_items;

		public virtual string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; }
		}

		public virtual string Surname
		{
			get { return _surname; }
			set { _surname = value; }
		}

		public virtual bool IsIll
		{
			get { return _isIll; }
			set { _isIll = value; }
		}

		public virtual int Initiative
		{
			get { return _initiative; }
			set { _initiative = value; }
		}

		public virtual int Glory
		{
			get { return _glory; }
			set { _glory = value; }
		}

		public virtual int ParentalApproval
		{
			get { return _parentalApproval; }
			set { _parentalApproval = value; }
		}

		public virtual College College
		{
			get { return _college; }
			set { _college = value; }
		}

		public virtual Clique Clique
		{
			get { return _clique; }
			set { _clique = value; }
		}

		public virtual IList<CliqueName> CliqueNames
		{
			get
			{
				if (_cliqueNames == null)
				{
					_cliqueNames = new List<CliqueName>();
				}
				return _cliqueNames;
			}
			set { _cliqueNames = value; }
		}

		public virtual Familiar Familiar
		{
			get { return _familiar; }
			set { _familiar = value; }
		}

		public virtual IList<Clazz> Clazzes
		{
			get
			{
				if (_clazzes == null)
				{
					_clazzes = new List<Clazz>();
				}
				return _clazzes;
			}
			set { _clazzes = value; }
		}

		public virtual IList<Clazz> StudyClasses
		{
			get
			{
				if (_studyClasses == null)
				{
					_studyClasses = new List<Clazz>();
				}
				return _studyClasses;
			}
			set { _studyClasses = value; }
		}

		public virtual IList<Clazz> MorningStudyClasses
		{
			get
			{
				if (_morningStudyClasses == null)
				{
					_morningStudyClasses = new List<Clazz>();
				}
				return _morningStudyClasses;
			}
			set { _morningStudyClasses = value; }
		}

		public virtual IList<Clazz> AfternoonStudyClasses
		{
			get
			{
				if (_afternoonStudyClasses == null)
				{
					_afternoonStudyClasses = new List<Clazz>();
				}
				return _afternoonStudyClasses;
			}
			set { _afternoonStudyClasses = value; }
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

		public virtual IList<Action> Actions
		{
			get
			{
				if (_actions == null)
				{
					_actions = new List<Action>();
				}
				return _actions;
			}
			set { _actions = value; }
		}

		public virtual IList<Spell> Spells
		{
			get
			{
				if (_spells == null)
				{
					_spells = new List<Spell>();
				}
				return _spells;
			}
			set { _spells = value; }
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

		public virtual IList<ItemInstance> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<ItemInstance>();
				}
				return _items;
			}
			set { _items = value; }
		}

		/// <summary>
		/// Sets the familiar; AddFamiliar in FamiliarSystem calls it when the familiar keeps its
		/// name.
		/// </summary>
		public virtual void SetFamiliarWithoutRename(Familiar familiar)
		{
			// Assigns the field directly instead of going through the virtual Familiar setter, so
			// any override of that setter is not run.
			_familiar = familiar;
		}

		/// <summary>
		/// The first name, or the display name when there is no first name.
		/// </summary>
		public override string ShortDisplayName
		{
			// A character with only a surname has an empty FirstName, so this returns DisplayName
			// rather than the Surname field.
			get { return string.IsNullOrEmpty(FirstName) ? DisplayName : FirstName; }
		}

		/// <summary>
		/// First name and surname joined by a space; an empty part is left out. With neither, the
		/// name set through DisplayName.
		/// </summary>
		protected override string GetDisplayName()
		{
			// Worked cases: "Ann" and "Reed" give "Ann Reed"; "Ann" with a null or empty surname
			// gives "Ann"; an empty first name with "Reed" gives "Reed"; both empty fall through
			// to the base name.
			if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(Surname))
				return base.GetDisplayName();
			if (string.IsNullOrEmpty(Surname))
				return FirstName;
			if (string.IsNullOrEmpty(FirstName))
				return Surname;
			return FirstName + " " + Surname;
		}

		public override void SaveToStream(Stream stream)
		{
			// Base actor data goes first, and the load below also calls the base load first, so
			// both halves stay aligned.
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteString(_firstName, stream);
			PersistEntitySerializer.WriteString(_surname, stream);
			// Values are written from the backing fields, not the lazy properties, so a list that
			// was never read is handed to the serializer as it is.
			PersistEntitySerializer.WriteBoolean(_isIll, stream);
			PersistEntitySerializer.WriteInt32(_initiative, stream);
			PersistEntitySerializer.WriteInt32(_glory, stream);
			PersistEntitySerializer.WriteInt32(_parentalApproval, stream);
			PersistEntitySerializer.WritePersistEntity(_college, stream);
			PersistEntitySerializer.WritePersistEntity(_clique, stream);
			PersistEntitySerializer.WritePersistEntityList<CliqueName>(_cliqueNames, stream);
			PersistEntitySerializer.WritePersistEntity(_familiar, stream);
			// The four class lists share the type Clazz, so swapping any two of these writes, or
			// the matching reads, would not be caught by a type mismatch and would put classes
			// into the wrong list.
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_clazzes, stream);
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_studyClasses, stream);
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_morningStudyClasses, stream);
			PersistEntitySerializer.WritePersistEntityList<Clazz>(_afternoonStudyClasses, stream);
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntityList<Action>(_actions, stream);
			PersistEntitySerializer.WritePersistEntityList<Spell>(_spells, stream);
			PersistEntitySerializer.WritePersistEntityList<MonsterSkill>(_skills, stream);
			PersistEntitySerializer.WritePersistEntityList<ItemInstance>(_items, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Reads follow the exact write order above. Adding a field means adding it at the same
			// position in both methods, and streams written before the change will no longer line
			// up.
			_firstName = PersistEntitySerializer.ReadString(stream);
			_surname = PersistEntitySerializer.ReadString(stream);
			_isIll = PersistEntitySerializer.ReadBoolean(stream);
			// Initiative, Glory and ParentalApproval are all Int32 in the stream, so the type
			// system cannot catch a change in their relative order either.
			_initiative = PersistEntitySerializer.ReadInt32(stream);
			_glory = PersistEntitySerializer.ReadInt32(stream);
			_parentalApproval = PersistEntitySerializer.ReadInt32(stream);
			_college = PersistEntitySerializer.ReadPersistEntity<College>(stream);
			_clique = PersistEntitySerializer.ReadPersistEntity<Clique>(stream);
			// A list read here replaces the field outright, so any list the lazy getter created
			// earlier is dropped.
			_cliqueNames = PersistEntitySerializer.ReadPersistEntityList<CliqueName>(stream);
			_familiar = PersistEntitySerializer.ReadPersistEntity<Familiar>(stream);
			_clazzes = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_studyClasses = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_morningStudyClasses = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_afternoonStudyClasses = PersistEntitySerializer.ReadPersistEntityList<Clazz>(stream);
			_abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
			_actions = PersistEntitySerializer.ReadPersistEntityList<Action>(stream);
			_spells = PersistEntitySerializer.ReadPersistEntityList<Spell>(stream);
			_skills = PersistEntitySerializer.ReadPersistEntityList<MonsterSkill>(stream);
			_items = PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
		}
	}
}

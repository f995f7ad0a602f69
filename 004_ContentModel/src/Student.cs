/*
 * Holds the stored state of an AI-driven student: three integer traits, base abilities, known
 * phemes, gift preferences, five AI tables with four matching magnitudes, a goal step and a
 * personality. SaveToStream writes the Character part first and then each field in a fixed order,
 * and LoadFromStream reads them back in exactly that order. The list properties create an empty
 * list on first read, so callers can add to them without a null check. The serializer, however,
 * works on the backing fields, so a list that was never read is passed to it unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Student driven by the AI: its behaviour tables with their magnitudes, the current step in its
	/// goal table, courage, deception and prosecution chances, and its gift preferences.
	/// </summary>
	[SerializableAttribute]
	public class Student : Character
	{
		private int									_courage;
		private int									_deception;
		private int									_prosecution;
		private Ability								_baseAbility;
		private Ability								_baseCliqueAbility;
		private IList<Pheme>						_phemas;
		private IList<GiftPreference>				_giftPreferences;
		/// <summary>
		/// Each of the five tables is stored as a separate entity reference. Only goal, personal,
		/// studies and interests have a magnitude field; the vendetta table has none.
		/// </summary>
		private GoalAITable							_goalAI;
		private PersonalAITable						_personalAI;
		private StudiesAITable						_studiesAI;
		private InterestsAITable					_interestsAI;
		private VendettaAITable						_vendettaAI;
		private int									_goalMagnitude;
		private int									_personalMagnitude;
		private int									_studiesMagnitude;
		private int									_interestsMagnitude;
		/// <summary>
		/// The setter accepts any int, and this class does not compare the step with the length of
		/// GoalAI.
		/// </summary>
		private int									_goalStep;
		private Personality							_personality;

		public virtual int Courage
		{
			get { return _courage; }
			set { _courage = value; }
		}

		public virtual int Deception
		{
			get { return _deception; }
			set { _deception = value; }
		}

		public virtual int Prosecution
		{
			get { return _prosecution; }
			set { _prosecution = value; }
		}

		public virtual Ability BaseAbility
		{
			get { return _baseAbility; }
			set { _baseAbility = value; }
		}

		public virtual Ability BaseCliqueAbility
		{
			get { return _baseCliqueAbility; }
			set { _baseCliqueAbility = value; }
		}

		public virtual IList<Pheme> Phemas
		{
			get
			{
				// Creating the list here and storing it means that repeated reads return the same
				// instance. Items added through the property therefore stay on the student and are
				// written by the next save.
				if (_phemas == null)
				{
					_phemas = new List<Pheme>();
				}
				return _phemas;
			}
			set { _phemas = value; }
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

		public virtual GoalAITable GoalAI
		{
			get { return _goalAI; }
			set { _goalAI = value; }
		}

		public virtual PersonalAITable PersonalAI
		{
			get { return _personalAI; }
			set { _personalAI = value; }
		}

		public virtual StudiesAITable StudiesAI
		{
			get { return _studiesAI; }
			set { _studiesAI = value; }
		}

		public virtual InterestsAITable InterestsAI
		{
			get { return _interestsAI; }
			set { _interestsAI = value; }
		}

		public virtual VendettaAITable VendettaAI
		{
			get { return _vendettaAI; }
			set { _vendettaAI = value; }
		}

		public virtual int GoalMagnitude
		{
			get { return _goalMagnitude; }
			set { _goalMagnitude = value; }
		}

		public virtual int PersonalMagnitude
		{
			get { return _personalMagnitude; }
			set { _personalMagnitude = value; }
		}

		public virtual int StudiesMagnitude
		{
			get { return _studiesMagnitude; }
			set { _studiesMagnitude = value; }
		}

		public virtual int InterestsMagnitude
		{
			get { return _interestsMagnitude; }
			set { _interestsMagnitude = value; }
		}

		public virtual int GoalStep
		{
			get { return _goalStep; }
			set { _goalStep = value; }
		}

		public virtual Personality Personality
		{
			get { return _personality; }
			set { _personality = value; }
		}

		/// <summary>
		/// The byte layout is positional. Adding, removing or reordering a write here without the
		/// same change at the same place in LoadFromStream makes every later read take the wrong
		/// bytes. For example, a new Int32 written after _courage would be read back as _deception.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_courage, stream);
			PersistEntitySerializer.WriteInt32(_deception, stream);
			PersistEntitySerializer.WriteInt32(_prosecution, stream);
			PersistEntitySerializer.WritePersistEntity(_baseAbility, stream);
			PersistEntitySerializer.WritePersistEntity(_baseCliqueAbility, stream);
			// The raw fields are written rather than Phemas and GiftPreferences, so saving does
			// not create empty lists on an unread student.
			PersistEntitySerializer.WritePersistEntityList<Pheme>(_phemas, stream);
			PersistEntitySerializer.WritePersistEntityList<GiftPreference>(_giftPreferences, stream);
			PersistEntitySerializer.WritePersistEntity(_goalAI, stream);
			PersistEntitySerializer.WritePersistEntity(_personalAI, stream);
			PersistEntitySerializer.WritePersistEntity(_studiesAI, stream);
			PersistEntitySerializer.WritePersistEntity(_interestsAI, stream);
			PersistEntitySerializer.WritePersistEntity(_vendettaAI, stream);
			// The four magnitudes follow all five tables, in the same order as the tables above.
			// The vendetta table has no magnitude, so nothing is written for it here.
			PersistEntitySerializer.WriteInt32(_goalMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_personalMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_studiesMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_interestsMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_goalStep, stream);
			PersistEntitySerializer.WritePersistEntity(_personality, stream);
		}

		/// <summary>
		/// Must consume exactly what SaveToStream produced, starting with the Character part.
		/// Reading a field in the wrong order would misread the rest of the student and any data
		/// that follows it in the stream.
		/// </summary>
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_courage = PersistEntitySerializer.ReadInt32(stream);
			_deception = PersistEntitySerializer.ReadInt32(stream);
			_prosecution = PersistEntitySerializer.ReadInt32(stream);
			_baseAbility = PersistEntitySerializer.ReadPersistEntity<Ability>(stream);
			_baseCliqueAbility = PersistEntitySerializer.ReadPersistEntity<Ability>(stream);
			// The loaded lists replace the fields directly. If a field comes back null, the
			// property getter later supplies an empty list.
			_phemas = PersistEntitySerializer.ReadPersistEntityList<Pheme>(stream);
			_giftPreferences = PersistEntitySerializer.ReadPersistEntityList<GiftPreference>(stream);
			_goalAI = PersistEntitySerializer.ReadPersistEntity<GoalAITable>(stream);
			_personalAI = PersistEntitySerializer.ReadPersistEntity<PersonalAITable>(stream);
			_studiesAI = PersistEntitySerializer.ReadPersistEntity<StudiesAITable>(stream);
			_interestsAI = PersistEntitySerializer.ReadPersistEntity<InterestsAITable>(stream);
			_vendettaAI = PersistEntitySerializer.ReadPersistEntity<VendettaAITable>(stream);
			_goalMagnitude = PersistEntitySerializer.ReadInt32(stream);
			_personalMagnitude = PersistEntitySerializer.ReadInt32(stream);
			_studiesMagnitude = PersistEntitySerializer.ReadInt32(stream);
			_interestsMagnitude = PersistEntitySerializer.ReadInt32(stream);
			_goalStep = PersistEntitySerializer.ReadInt32(stream);
			// The personality is last on both sides. A new field belongs after it on save and
			// after it on load.
			_personality = PersistEntitySerializer.ReadPersistEntity<Personality>(stream);
		}
	}
}

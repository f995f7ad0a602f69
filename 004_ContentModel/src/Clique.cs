/*
 * Holds a clique of characters together with its infighting state: a flag, the two leading
 * characters, and the lists of members in each faction, the neutral ones and the sacrificed ones.
 * Each list property creates an empty list on first read when its field is null, so callers can
 * add to it directly. SaveToStream and LoadFromStream handle the base fields first and then these
 * fields in one fixed order, which the two methods must keep in step.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Clique of characters. During infighting the members split into two factions led by the two
	/// infighting characters, and the rest stay neutral; sacrificed members are also listed.
	/// </summary>
	[SerializableAttribute]
	public class Clique : NamedEntity
	{
		/// <summary>
		/// Full membership; the faction, neutral and sacrificed lists are separate lists, and
		/// nothing in this class keeps them inside or apart from this one.
		/// </summary>
		private IList<Character>					_characters;
		/// <summary>
		/// Set from outside; nothing here clears the infighting characters or faction lists when it
		/// turns false.
		/// </summary>
		private bool								_hasInfighting;
		private Character							_firstInfightingCharacter;
		private Character							_secondInfightingCharacter;
		private IList<Character>					_firstFactionCharacters;
		private IList<Character>					_secondFactionCharacters;
		private IList<Character>					_neutralCharacters;
		private IList<Character>					_sacrificedCharacters;

		public virtual IList<Character> Characters
		{
			get
			{
				// A null field, whether after construction or after a load that yields null, is
				// replaced by a new empty list, and that same list is returned on later reads.
				if (_characters == null)
				{
					_characters = new List<Character>();
				}
				return _characters;
			}
			set { _characters = value; }
		}

		public virtual bool HasInfighting
		{
			get { return _hasInfighting; }
			set { _hasInfighting = value; }
		}

		public virtual Character FirstInfightingCharacter
		{
			get { return _firstInfightingCharacter; }
			set { _firstInfightingCharacter = value; }
		}

		public virtual Character SecondInfightingCharacter
		{
			get { return _secondInfightingCharacter; }
			set { _secondInfightingCharacter = value; }
		}

		public virtual IList<Character> FirstFactionCharacters
		{
			get
			{
				if (_firstFactionCharacters == null)
				{
					_firstFactionCharacters = new List<Character>();
				}
				return _firstFactionCharacters;
			}
			set { _firstFactionCharacters = value; }
		}

		public virtual IList<Character> SecondFactionCharacters
		{
			get
			{
				if (_secondFactionCharacters == null)
				{
					_secondFactionCharacters = new List<Character>();
				}
				return _secondFactionCharacters;
			}
			set { _secondFactionCharacters = value; }
		}

		public virtual IList<Character> NeutralCharacters
		{
			get
			{
				if (_neutralCharacters == null)
				{
					_neutralCharacters = new List<Character>();
				}
				return _neutralCharacters;
			}
			set { _neutralCharacters = value; }
		}

		public virtual IList<Character> SacrificedCharacters
		{
			get
			{
				if (_sacrificedCharacters == null)
				{
					_sacrificedCharacters = new List<Character>();
				}
				return _sacrificedCharacters;
			}
			set { _sacrificedCharacters = value; }
		}

		/// <summary>
		/// Goes through the Characters getter, so on a clique with no list yet it creates an empty
		/// one and returns false; matching uses the list's own Contains.
		/// </summary>
		public virtual bool Contains(Character character)
		{
			return Characters.Contains(character);
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Writes the field rather than the property, so a list never read is passed as it is,
			// possibly null.
			PersistEntitySerializer.WritePersistEntityList<Character>(_characters, stream);
			PersistEntitySerializer.WriteBoolean(_hasInfighting, stream);
			PersistEntitySerializer.WritePersistEntity(_firstInfightingCharacter, stream);
			PersistEntitySerializer.WritePersistEntity(_secondInfightingCharacter, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_firstFactionCharacters, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_secondFactionCharacters, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_neutralCharacters, stream);
			PersistEntitySerializer.WritePersistEntityList<Character>(_sacrificedCharacters, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Each read must sit at the same position as its write in SaveToStream; swapping two
			// reads of the same type would load values into the wrong fields without any error.
			_characters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_hasInfighting = PersistEntitySerializer.ReadBoolean(stream);
			_firstInfightingCharacter = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_secondInfightingCharacter = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_firstFactionCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_secondFactionCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_neutralCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
			_sacrificedCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
		}
	}
}

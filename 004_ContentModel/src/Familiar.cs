/*
 * Holds a familiar's kind, breed, owning character, illness flag and abilities on top of the
 * PersonalizedActor data. It writes and reads them to a stream in one fixed order after the base
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Familiar of a character, of a familiar type and a breed, with its own abilities.
	/// </summary>
	[SerializableAttribute]
	public class Familiar : PersonalizedActor
	{
		private FamiliarType						_type;
		private BreedType							_breedType;
		private Character							_character;
		private bool								_isIll;
		private IList<Ability>						_abilities;

		public virtual FamiliarType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public virtual BreedType BreedType
		{
			get { return _breedType; }
			set { _breedType = value; }
		}

		public virtual Character Character
		{
			get { return _character; }
			set { _character = value; }
		}

		public virtual bool IsIll
		{
			get { return _isIll; }
			set { _isIll = value; }
		}

		/// <summary>
		/// Made empty on first read, so callers can add to it without a null check; the getter
		/// returns the stored list itself, not a copy.
		/// </summary>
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

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_type, stream);
			PersistEntitySerializer.WritePersistEntity(_breedType, stream);
			PersistEntitySerializer.WritePersistEntity(_character, stream);
			PersistEntitySerializer.WriteBoolean(_isIll, stream);
			// The field is written as it is, so a list never read or set through Abilities reaches
			// the serializer as null.
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_type = PersistEntitySerializer.ReadPersistEntity<FamiliarType>(stream);
			_breedType = PersistEntitySerializer.ReadPersistEntity<BreedType>(stream);
			_character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_isIll = PersistEntitySerializer.ReadBoolean(stream);
			// Loading assigns a new list, so references taken earlier from Abilities still point
			// at the old one.
			_abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A named constellation. Its type picks the curve the astrology system gives it, and while
	/// it is dominant its abilities can be granted.
	/// </summary>
	[SerializableAttribute]
	public class Constellation : NamedEntity
	{
		private ConstellationType				_constellationType;
		private string							_description;
		private IList<ConstellationAbility>		_abilities;

		public virtual ConstellationType ConstellationType
		{
			get { return _constellationType; }
			set { _constellationType = value; }
		}

		public virtual string Description
		{
			get
			{
				// With the string cache on, the text comes from the cache keyed "Description".
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public virtual IList<ConstellationAbility> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<ConstellationAbility>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		/// <summary>
		/// The type is stored as a single byte; the description is in the stream only when the
		/// string cache is off.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_constellationType, stream);
			PersistEntitySerializer.WritePersistEntityList<ConstellationAbility>(_abilities, stream);

			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_constellationType	= (ConstellationType)PersistEntitySerializer.ReadByte(stream);
			_abilities			= PersistEntitySerializer.ReadPersistEntityList<ConstellationAbility>(stream);

			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}

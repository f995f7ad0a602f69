using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An item's leaning toward one pheme or one spell type, as AffinityType says. A positive
	/// Value favours it, a negative Value works against it.
	/// </summary>
	[SerializableAttribute]
	public class Affinity : PersistEntity
	{
		private AffinityType	_affinityType;
		private Pheme			_pheme;
		private SpellType		_spellType;
		private int				_value;

		public virtual AffinityType AffinityType
		{
			get { return _affinityType; }
			set { _affinityType = value; }
		}

		/// <summary>
		/// Read only when AffinityType is Pheme.
		/// </summary>
		public virtual Pheme Pheme
		{
			get { return _pheme; }
			set { _pheme = value; }
		}

		/// <summary>
		/// Read only when AffinityType is SpellType.
		/// </summary>
		public virtual SpellType SpellType
		{
			get { return _spellType; }
			set { _spellType = value; }
		}

		public virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// The name of the pheme or spell type referred to, with the signed value after it, as
		/// in "Name (+2)". Without that entity the base name is used.
		/// </summary>
		protected override string GetDisplayName()
		{
			PersistEntity target = (AffinityType == AffinityType.Pheme) ? (PersistEntity)Pheme : (PersistEntity)SpellType;
			if (target == null)
				return base.GetDisplayName();
			return string.Format("{0} ({1:+0;-0;0})", target.DisplayName, Value);
		}

		/// <summary>
		/// The type is stored as a single byte; the load order must match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_affinityType, stream);
			PersistEntitySerializer.WritePersistEntity(_pheme, stream);
			PersistEntitySerializer.WritePersistEntity(_spellType, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_affinityType	= (AffinityType)PersistEntitySerializer.ReadByte(stream);
			_pheme			= PersistEntitySerializer.ReadPersistEntity<Pheme>(stream);
			_spellType		= PersistEntitySerializer.ReadPersistEntity<SpellType>(stream);
			_value			= PersistEntitySerializer.ReadInt32(stream);
		}
	}
}

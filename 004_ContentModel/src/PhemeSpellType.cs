using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Links a pheme to a spell type. An opposing link cancels up to Magnitude phemes of that spell
	/// type when the phemes of a cast are combined.
	/// </summary>
	[SerializableAttribute]
	public class PhemeSpellType : PersistEntity
	{
		private SpellType			_spellType;
		private int					_magnitude;
		private bool				_opposition;

		public virtual SpellType SpellType
		{
			get { return _spellType; }
			set { _spellType = value; }
		}

		public	virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public	virtual bool Opposition
		{
			get { return _opposition; }
			set { _opposition = value; }
		}

		/// <summary>
		/// Shown under the name of its spell type.
		/// </summary>
		protected override string GetDisplayName()
		{
			if (_spellType == null)
			{
				return base.GetDisplayName();
			}
			return _spellType.DisplayName;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WriteBoolean(_opposition, stream);
			PersistEntitySerializer.WritePersistEntity(_spellType, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_magnitude		= PersistEntitySerializer.ReadInt32(stream);
			_opposition		= PersistEntitySerializer.ReadBoolean(stream);
			_spellType		= PersistEntitySerializer.ReadPersistEntity<SpellType>(stream);
		}
	}
}

using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// One side of a roll: the attribute and skill it rolls with, and the bonuses added to it.
	/// </summary>
	[SerializableAttribute]
	public class RollContext : PersistEntity
	{
		private AttributeType		_attribute;
		private Skill				_skill;
		private IList<RollBonus>	_bonuses;

		public	virtual AttributeType Attribute
		{
			get { return _attribute; }
			set { _attribute = value; }
		}

		public	virtual Skill Skill
		{
			get { return _skill; }
			set { _skill = value; }
		}

		public	virtual IList<RollBonus> Bonuses
		{
			get
			{
				if (_bonuses == null)
				{
					_bonuses = new List<RollBonus>();
				}
				// Destroyed bonuses are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<RollBonus>(_bonuses);
			}
			set { _bonuses = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_attribute, stream);
			PersistEntitySerializer.WritePersistEntity(_skill, stream);
			PersistEntitySerializer.WritePersistEntityList<RollBonus>(_bonuses, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_attribute		= (AttributeType)PersistEntitySerializer.ReadByte(stream);
			_skill			= PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_bonuses		= PersistEntitySerializer.ReadPersistEntityList<RollBonus>(stream);
		}
	}
}

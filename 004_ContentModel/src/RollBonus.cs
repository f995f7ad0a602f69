using System;

namespace ContentModel
{
	/// <summary>
	/// Bonus added to one side of a roll. BonusType says whether BonusValue counts always, the
	/// number of the BonusEntity item the owner holds counts, or BonusValue counts only when the
	/// owner has the BonusEntity.
	/// </summary>
	[SerializableAttribute]
	public class RollBonus : PersistEntity
	{
		private RollBonusType	_bonusType;
		private int				_bonusValue;
		private SelectionItem	_bonusEntity;

		public	virtual RollBonusType BonusType
		{
			get { return _bonusType; }
			set { _bonusType = value; }
		}

		public	virtual int BonusValue
		{
			get { return _bonusValue; }
			set { _bonusValue = value; }
		}

		public	virtual SelectionItem BonusEntity
		{
			get { return _bonusEntity; }
			set { _bonusEntity = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_bonusType, stream);
			PersistEntitySerializer.WriteInt32(_bonusValue, stream);
			PersistEntitySerializer.WritePersistEntity(_bonusEntity, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_bonusType		= (RollBonusType)PersistEntitySerializer.ReadByte(stream);
			_bonusValue		= PersistEntitySerializer.ReadInt32(stream);
			_bonusEntity	= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
		}
	}
}

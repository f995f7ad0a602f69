using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Links an ability to an item, with the artificing power needed for an instance to get it.
	/// </summary>
	[SerializableAttribute]
	public class ItemAbility : PersistEntity
	{
		private Item				_item;
		private Ability				_ability;
		private int					_threshold;

		public virtual Item Item
		{
			get { return _item; }
			set { _item = value; }
		}

		public virtual Ability Ability
		{
			get { return _ability; }
			set { _ability = value; }
		}

		public	virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value; }
		}

		/// <summary>
		/// Shown under the name of its ability.
		/// </summary>
		protected override string GetDisplayName()
		{
			if (_ability == null)
			{
				return base.GetDisplayName();
			}
			return _ability.DisplayName;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WritePersistEntity(_item, stream);
			PersistEntitySerializer.WritePersistEntity(_ability, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_threshold		= PersistEntitySerializer.ReadInt32(stream);
			_item			= PersistEntitySerializer.ReadPersistEntity<Item>(stream);
			_ability		= PersistEntitySerializer.ReadPersistEntity<Ability>(stream);
		}
	}
}

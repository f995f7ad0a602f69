using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named dictionary entry for a kind of item. Magnitude is how many items of the kind can be
	/// worn at once; kinds with 0 or less get no paperdoll slot.
	/// </summary>
	[SerializableAttribute]
	public class ItemType : NamedEntity
	{
		private int							_magnitude;
		private IList<Item>					_items;

		public	virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public virtual IList<Item> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<Item>();
				}
				// Destroyed items are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<Item>(_items);
			}
			set { _items = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WritePersistEntityList<Item>(_items, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_magnitude	= PersistEntitySerializer.ReadInt32(stream);
			_items		= PersistEntitySerializer.ReadPersistEntityList<Item>(stream);
		}
	}
}

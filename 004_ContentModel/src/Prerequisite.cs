using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// Condition list that gates an action, item, story step and the like. LogicalType says
	/// whether any item or every item must pass; a prerequisite without items always passes.
	/// </summary>
	[SerializableAttribute]
	public class Prerequisite : PersistEntity
	{
		private PrerequisiteLogicalType		_logicalType;
		private IList<PrerequisiteItem>		_items;

		public	virtual PrerequisiteLogicalType LogicalType
		{
			get { return _logicalType; }
			set { _logicalType = value; }
		}

		public	virtual IList<PrerequisiteItem> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<PrerequisiteItem>();
				}
				// Destroyed items are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<PrerequisiteItem>(_items);
			}
			set { _items = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_logicalType, stream);
			PersistEntitySerializer.WritePersistEntityList<PrerequisiteItem>(_items, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_logicalType	= (PrerequisiteLogicalType)PersistEntitySerializer.ReadByte(stream);
			_items			= PersistEntitySerializer.ReadPersistEntityList<PrerequisiteItem>(stream);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ContentModel
{
	/// <summary>
	/// Snapshot of the items that are not destroyed; changes made through it are made to the
	/// owner's own list as well.
	/// </summary>
	[SerializableAttribute]
	internal class InventoryList : Collection<ItemInstance>
	{
		private readonly IList<ItemInstance> _owner;

		public InventoryList(IList<ItemInstance> owner)
			: base(PersistEntity.FilterDestroyed<ItemInstance>(owner))
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, ItemInstance item)
		{
			base.InsertItem(index, item);
			_owner.Add(item);
		}

		protected override void RemoveItem(int index)
		{
			_owner.Remove(this[index]);
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, ItemInstance item)
		{
			_owner.Remove(this[index]);
			base.SetItem(index, item);
			_owner.Add(item);
		}

		protected override void ClearItems()
		{
			foreach (ItemInstance item in this)
			{
				_owner.Remove(item);
			}
			base.ClearItems();
		}
	}
}

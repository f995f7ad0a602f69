using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// One ingredient of a recipe: an item instance made from Item, or of ItemType, depending on
	/// IngredientType.
	/// </summary>
	[SerializableAttribute]
	public class Ingredient : PersistEntity
	{
		private IngredientType		_ingredientType;
		private Item				_item;
		private ItemType			_itemType;

		public	virtual IngredientType IngredientType
		{
			get { return _ingredientType; }
			set { _ingredientType = value; }
		}

		/// <summary>
		/// The required item template, used when IngredientType is Item.
		/// </summary>
		public virtual Item Item
		{
			get { return _item; }
			set { _item = value; }
		}

		/// <summary>
		/// The required item type, used when IngredientType is ItemType.
		/// </summary>
		public virtual ItemType ItemType
		{
			get { return _itemType; }
			set { _itemType = value; }
		}

		/// <summary>
		/// Shown under the name of what it asks for.
		/// </summary>
		protected override string GetDisplayName()
		{
			PersistEntity required = _ingredientType == IngredientType.Item ? (PersistEntity)_item : _itemType;
			if (required == null)
			{
				return base.GetDisplayName();
			}
			return required.DisplayName;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteByte((byte)_ingredientType, stream);
			PersistEntitySerializer.WritePersistEntity(_item, stream);
			PersistEntitySerializer.WritePersistEntity(_itemType, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_ingredientType	= (IngredientType)PersistEntitySerializer.ReadByte(stream);
			_item			= PersistEntitySerializer.ReadPersistEntity<Item>(stream);
			_itemType		= PersistEntitySerializer.ReadPersistEntity<ItemType>(stream);
		}
	}
}

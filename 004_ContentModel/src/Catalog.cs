/*
 * Catalog entity holding a type, a prerequisite, a list of item instances and a description,
 * written after the base named-entity data in one fixed order. With
 * PersistentRepository.UseStringCache on, the description stays out of the binary stream:
 * Serialize stores it through SaveFileText and the getter reads it with GetFileText.
 * LoadFromStream must therefore run under the same flag setting that SaveToStream used.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ContentModel
{
	[SerializableAttribute]
	public class Catalog : NamedEntity
	{
		private CatalogType						_type;
		private string							_description;
		private Prerequisite					_prerequisite;
		private IList<ItemInstance>				_items;

		public	virtual CatalogType Type
		{
			get { return _type; }
			set { _type = value; }
		}
		public	virtual string Description
		{
			get
			{
				if(PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public	virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual IList<ItemInstance> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<ItemInstance>();
				}
				// Each get wraps the backing list in a new InventoryList, after a null list has
				// been replaced by an empty one, so the wrapper never receives null.
				return new InventoryList(_items);
			}
			set { _items = value; }
		}


		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			// The type is written as a single byte, so its values must fit 0..255; LoadFromStream
			// reads the fields back in exactly this order.
			PersistEntitySerializer.WriteByte((byte)_type, stream);
			
			PersistEntitySerializer.WritePersistEntityList<ItemInstance>(_items, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);

			if(!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_type					= (CatalogType)PersistEntitySerializer.ReadByte(stream);

			_items					= PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
			_prerequisite			= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			
			if(!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		public override void Serialize(System.IO.Stream stream)
		{
			base.Serialize(stream);

			if(PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}

/*
 * Describes how an item is artificed: a lazily created ingredient list, the artificing and
 * finishing rolls, and the item given on failure. All four are saved after the base entity data
 * and loaded back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// How an item is artificed: the ingredients it takes, the roll that makes it and the roll
	/// that finishes it, and the item that comes out when the making fails.
	/// </summary>
	[SerializableAttribute]
	public class Recipe : PersistEntity
	{
		private IList<Ingredient>	_ingredients;
		private Roll				_artificingRoll;
		private Roll				_finishingRoll;
		private Item				_failureItem;

		public virtual IList<Ingredient> Ingredients
		{
			get
			{
				// Creating the list on first read lets callers add ingredients without a null
				// check.
				if (_ingredients == null)
				{
					_ingredients = new List<Ingredient>();
				}
				return _ingredients;
			}
			set { _ingredients = value; }
		}

		public virtual Roll ArtificingRoll
		{
			get { return _artificingRoll; }
			set { _artificingRoll = value; }
		}

		public virtual Roll FinishingRoll
		{
			get { return _finishingRoll; }
			set { _finishingRoll = value; }
		}

		public virtual Item FailureItem
		{
			get { return _failureItem; }
			set { _failureItem = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// The ingredient list is written first, then the two rolls and the failure item;
			// LoadFromStream expects this exact order.
			PersistEntitySerializer.WritePersistEntityList<Ingredient>(_ingredients, stream);
			PersistEntitySerializer.WritePersistEntity(_artificingRoll, stream);
			PersistEntitySerializer.WritePersistEntity(_finishingRoll, stream);
			PersistEntitySerializer.WritePersistEntity(_failureItem, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Replaces the list outright with what the serializer returns, discarding any
			// ingredients added before loading.
			_ingredients = PersistEntitySerializer.ReadPersistEntityList<Ingredient>(stream);
			_artificingRoll = PersistEntitySerializer.ReadPersistEntity<Roll>(stream);
			_finishingRoll = PersistEntitySerializer.ReadPersistEntity<Roll>(stream);
			_failureItem = PersistEntitySerializer.ReadPersistEntity<Item>(stream);
		}
	}
}

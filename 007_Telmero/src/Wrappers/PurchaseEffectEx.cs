/*
 * Effect record for a purchase, holding the bought item instances and the cost. It serializes them
 * after the base effect data, first the item list and then the cost as a 32-bit integer, and
 * loading reads them back in that same order.
 */
namespace Telmero.Wrappers {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using ContentModel;

	[Serializable]
	public class PurchaseEffectEx : EffectEx {
		private List<ItemInstance> _boughtItems = new List<ItemInstance>();
		public List<ItemInstance> BoughtItems { get { return _boughtItems; } }

		private int _cost;
		public int Cost { get { return _cost; } set { _cost = value; } }

		public override void SaveToStream( Stream stream ) {
			base.SaveToStream( stream );

			PersistEntitySerializer.WritePersistEntityList( _boughtItems, stream );
			PersistEntitySerializer.WriteInt32( _cost, stream );
		}

		public override void LoadFromStream( Stream stream ) {
			base.LoadFromStream( stream );

			// Replaces the list object, so references taken from BoughtItems before loading still
			// point to the old list.
			_boughtItems = PersistEntitySerializer.ReadPersistEntityList<ItemInstance>( stream );
			_cost = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}

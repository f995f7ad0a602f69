using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Gift an actor likes, given as a selection item that resolves to an item or an item type.
	/// </summary>
	[SerializableAttribute]
	public class GiftPreference : PersistEntity
	{
		private SelectionItem						_gift;

		public virtual SelectionItem Gift
		{
			get { return _gift; }
			set { _gift = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_gift, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_gift = PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
		}
	}
}

/*
 * Enchantment entity tying an item, a key selection and a lock key to a quality, a ward value and
 * a list of enchantment abilities. SaveToStream and LoadFromStream handle these after the base
 * entity data in one fixed order: quality, ward, abilities, item, key, lock key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace ContentModel
{
	[SerializableAttribute]
	public class Enchantment : PersistEntity
	{
		private Item					_item;
		private int						_quality;
		private IList<EnchantmentAbility>			_abilities;
		private SelectionItem			_key;
		private int						_ward;
		
		private PersistEntity			_lockKey;

		public	virtual PersistEntity LockKey
		{
			get { return _lockKey; }
			set { _lockKey = value;}
		}

		public	virtual Item Item
		{
			get { return _item; }
			set { _item = value;}
		}

		public	virtual int Quality
		{
			get { return _quality; }
			set { _quality = value;}
		}

		public virtual IList<EnchantmentAbility> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities	= new List<EnchantmentAbility>();
				}
				// A missing list is replaced by an empty List that is stored and returned
				// directly, so abilities added through this property are kept and saved.
				return _abilities;
			}
			set { _abilities = value;}
		}

		public virtual SelectionItem Key
		{
			get { return _key; }
			set { _key = value;}
		}

		public virtual int Ward
		{
			get { return _ward; }
			set { _ward = value;}
		}

		protected override string GetDisplayName()
		{
			// Requires Key to be set. With quality 3 and ward 2, the text is the key's display
			// name followed by " (Quality = 3, Ward = 2)".
			return string.Format("{0} (Quality = {1}, Ward = {2})", Key.DisplayName, Quality, Ward);
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream( stream );

			PersistEntitySerializer.WriteInt32(_quality, stream);
			PersistEntitySerializer.WriteInt32(_ward, stream);
			
			PersistEntitySerializer.WritePersistEntityList<EnchantmentAbility>(_abilities, stream);

			PersistEntitySerializer.WritePersistEntity(_item, stream);
			PersistEntitySerializer.WritePersistEntity(_key, stream);

			PersistEntitySerializer.WritePersistEntity(_lockKey, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream( stream );

			_quality			= PersistEntitySerializer.ReadInt32(stream);
			_ward				= PersistEntitySerializer.ReadInt32(stream);

			_abilities		= PersistEntitySerializer.ReadPersistEntityList<EnchantmentAbility>(stream);

			_item			= PersistEntitySerializer.ReadPersistEntity<Item>(stream);
			_key			= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);

			// The lock key is read back as the general PersistEntity type, matching its declared
			// type.
			_lockKey		= PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
		}
	}
}

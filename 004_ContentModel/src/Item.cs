/*
 * Defines an item template: its durability, size, concealability, quality, worth and legality, its
 * slot kind, enchant skill and prerequisite, the abilities, affinities and enchantments it lends,
 * its instances and its recipe. SaveToStream writes the numbers and flags first, then the
 * references and lists, and the description last, and LoadFromStream reads them back in the same
 * order. Whether the description sits in the stream or in the string cache depends on
 * PersistentRepository.UseStringCache. That flag is read in the Description getter, in both stream
 * methods and in Serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Template of an item: the stats, abilities, affinities and enchantments that each of its
	/// instances starts from, and the list of those instances.
	/// </summary>
	[SerializableAttribute]
	public class Item : NamedEntity
	{
		/// <summary>
		/// Holds the text only when the string cache is off; with the cache on, the getter reads
		/// the cache and ignores this field, though the setter still writes here.
		/// </summary>
		private string						_description;
		private ItemType					_itemType;
		/// <summary>
		/// Only the template holds a DurabilityType; ItemInstance copies the magnitude and maximum
		/// but not this.
		/// </summary>
		private DurabilityType				_durability;
		private int							_durabilityMagnitude;
		private int							_durabilityMaximum;
		private int							_size;
		private int							_concealability;
		private int							_quality;
		private int							_worth;
		private bool						_illegal;
		private Skill						_enchantSkill;
		private Prerequisite				_prerequisite;
		private IList<ItemAbility>			_abilities;
		private IList<Affinity>				_affinities;
		private IList<Enchantment>			_enchantments;
		/// <summary>
		/// Each instance keeps a Template reference back to this item, but nothing here keeps the
		/// two sides in step, so adding to Instances does not set the instance's Template.
		/// </summary>
		private IList<ItemInstance>			_instances;
		private Recipe						_recipe;

		public	virtual string Description
		{
			get
			{
				// The flag is read on each get, so the same item can return different text if the
				// flag changes between calls.
				if(PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		/// <summary>
		/// The paperdoll slot kind the item is equipped in; null for items that are not worn.
		/// </summary>
		public	virtual ItemType ItemType
		{
			get { return _itemType; }
			set { _itemType = value; }
		}

		public	virtual DurabilityType Durability
		{
			get { return _durability; }
			set { _durability = value; }
		}

		public	virtual int DurabilityMagnitude
		{
			get { return _durabilityMagnitude; }
			set { _durabilityMagnitude = value; }
		}

		public	virtual int DurabilityMaximum
		{
			get { return _durabilityMaximum; }
			set { _durabilityMaximum = value; }
		}

		/// <summary>
		/// Space the item takes in an inventory.
		/// </summary>
		public	virtual int Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public	virtual int Concealability
		{
			get { return _concealability; }
			set { _concealability = value; }
		}

		public	virtual int Quality
		{
			get { return _quality; }
			set { _quality = value; }
		}

		public	virtual int Worth
		{
			get { return _worth; }
			set { _worth = value; }
		}

		public	virtual bool Illegal
		{
			get { return _illegal; }
			set { _illegal = value; }
		}

		/// <summary>
		/// The skill used when enchanting instances of this item.
		/// </summary>
		public	virtual Skill EnchantSkill
		{
			get { return _enchantSkill; }
			set { _enchantSkill = value; }
		}

		public	virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual IList<ItemAbility> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<ItemAbility>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		public virtual IList<Affinity> Affinities
		{
			get
			{
				if (_affinities == null)
				{
					_affinities = new List<Affinity>();
				}
				return _affinities;
			}
			set { _affinities = value; }
		}

		public virtual IList<Enchantment> Enchantments
		{
			get
			{
				if (_enchantments == null)
				{
					_enchantments = new List<Enchantment>();
				}
				return _enchantments;
			}
			set { _enchantments = value; }
		}

		/// <summary>
		/// The instances made from this template. Callers add to it, so the stored list is
		/// returned.
		/// </summary>
		public virtual IList<ItemInstance> Instances
		{
			get
			{
				if (_instances == null)
				{
					_instances = new List<ItemInstance>();
				}
				return _instances;
			}
			set { _instances = value; }
		}

		/// <summary>
		/// How the item is artificed; null for an item that cannot be made.
		/// </summary>
		public virtual Recipe Recipe
		{
			get { return _recipe; }
			set { _recipe = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// The durability type is cast to one byte, so its enum values must fit in 0 to 255.
			PersistEntitySerializer.WriteByte((byte)_durability, stream);
			PersistEntitySerializer.WriteInt32(_durabilityMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_durabilityMaximum, stream);
			PersistEntitySerializer.WriteInt32(_size, stream);
			PersistEntitySerializer.WriteInt32(_concealability, stream);
			PersistEntitySerializer.WriteInt32(_quality, stream);
			PersistEntitySerializer.WriteInt32(_worth, stream);
			PersistEntitySerializer.WriteBoolean(_illegal, stream);

			// References and lists follow the scalar fields. ItemInstance saves its stats in a
			// different order, with legality before durability, so the two layouts are not
			// interchangeable.
			PersistEntitySerializer.WritePersistEntity(_itemType, stream);
			PersistEntitySerializer.WritePersistEntity(_enchantSkill, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WritePersistEntityList<ItemAbility>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntityList<Affinity>(_affinities, stream);
			PersistEntitySerializer.WritePersistEntityList<Enchantment>(_enchantments, stream);
			// The instance list is written from the raw field, so it may be null if Instances was
			// never read or set.
			PersistEntitySerializer.WritePersistEntityList<ItemInstance>(_instances, stream);
			PersistEntitySerializer.WritePersistEntity(_recipe, stream);

			// The same flag must hold when the stream is read back, because LoadFromStream reads
			// this string only when the cache is off. A mismatch leaves the string unread or reads
			// past the item's data.
			if(!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_durability				= (DurabilityType)PersistEntitySerializer.ReadByte(stream);
			_durabilityMagnitude	= PersistEntitySerializer.ReadInt32(stream);
			_durabilityMaximum		= PersistEntitySerializer.ReadInt32(stream);
			_size					= PersistEntitySerializer.ReadInt32(stream);
			_concealability			= PersistEntitySerializer.ReadInt32(stream);
			_quality				= PersistEntitySerializer.ReadInt32(stream);
			_worth					= PersistEntitySerializer.ReadInt32(stream);
			_illegal				= PersistEntitySerializer.ReadBoolean(stream);

			_itemType				= PersistEntitySerializer.ReadPersistEntity<ItemType>(stream);
			_enchantSkill			= PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_prerequisite			= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_abilities				= PersistEntitySerializer.ReadPersistEntityList<ItemAbility>(stream);
			_affinities				= PersistEntitySerializer.ReadPersistEntityList<Affinity>(stream);
			_enchantments			= PersistEntitySerializer.ReadPersistEntityList<Enchantment>(stream);
			_instances				= PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
			_recipe					= PersistEntitySerializer.ReadPersistEntity<Recipe>(stream);

			// Nothing is read when the cache is on, so _description keeps whatever it held before
			// loading.
			if(!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		/// <summary>
		/// With the cache on, the description is saved to the cache here instead of into the
		/// stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			// _description is passed by ref, so SaveFileText may change the field itself.
			if(PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}

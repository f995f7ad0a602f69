using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A named place characters visit and explore. It holds the items lying there, its monsters,
	/// the abilities and topics it teaches, and the story a first visit may start.
	/// </summary>
	[SerializableAttribute]
	public class Location : NamedEntity
	{
		private LocationType			_locationType;
		private string					_description;
		private int						_chanceOfDiscovery;
		private int						_explorationDifficulty;
		private Story					_discoveryStory;
		private IList<ItemInstance>		_items;
		private IList<Monster>			_monsters;
		private IList<Ability>			_abilities;
		private IList<Topic>			_topics;

		public virtual LocationType LocationType
		{
			get { return _locationType; }
			set { _locationType = value; }
		}

		public virtual string Description
		{
			get
			{
				// With the string cache on, the text comes from the cache keyed "Description".
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public virtual int ChanceOfDiscovery
		{
			get { return _chanceOfDiscovery; }
			set { _chanceOfDiscovery = value; }
		}

		/// <summary>
		/// A location is open to an exploration power at least this high.
		/// </summary>
		public virtual int ExplorationDifficulty
		{
			get { return _explorationDifficulty; }
			set { _explorationDifficulty = value; }
		}

		/// <summary>
		/// Started when the player first visits the location; may be null.
		/// </summary>
		public virtual Story DiscoveryStory
		{
			get { return _discoveryStory; }
			set { _discoveryStory = value; }
		}

		/// <summary>
		/// The stored list itself, destroyed items included; adding and removing here changes the
		/// location.
		/// </summary>
		public virtual IList<ItemInstance> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<ItemInstance>();
				}
				return _items;
			}
			set { _items = value; }
		}

		/// <summary>
		/// A new list of the items that are not destroyed, so callers may change Items while they
		/// walk it. Adding to or removing from this list also adds to or removes from Items.
		/// </summary>
		public virtual IList<ItemInstance> Inventory
		{
			get { return new InventoryList(Items); }
		}

		/// <summary>
		/// The stored list itself, destroyed monsters included.
		/// </summary>
		public virtual IList<Monster> Monsters
		{
			get
			{
				if (_monsters == null)
				{
					_monsters = new List<Monster>();
				}
				return _monsters;
			}
			set { _monsters = value; }
		}

		/// <summary>
		/// A new list of the monsters that are not destroyed; killed monsters are destroyed.
		/// </summary>
		public virtual IList<Monster> AliveMonsters
		{
			get { return PersistEntity.FilterDestroyed<Monster>(Monsters); }
		}

		public virtual IList<Ability> Abilities
		{
			get
			{
				if (_abilities == null)
				{
					_abilities = new List<Ability>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		public virtual IList<Topic> Topics
		{
			get
			{
				if (_topics == null)
				{
					_topics = new List<Topic>();
				}
				return _topics;
			}
			set { _topics = value; }
		}

		/// <summary>
		/// The raw lists are written, so destroyed items and monsters are still saved. The
		/// description is in the stream only when the string cache is off.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_locationType, stream);
			PersistEntitySerializer.WriteInt32(_chanceOfDiscovery, stream);
			PersistEntitySerializer.WriteInt32(_explorationDifficulty, stream);
			PersistEntitySerializer.WritePersistEntity(_discoveryStory, stream);
			PersistEntitySerializer.WritePersistEntityList<ItemInstance>(_items, stream);
			PersistEntitySerializer.WritePersistEntityList<Monster>(_monsters, stream);
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntityList<Topic>(_topics, stream);

			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_locationType			= PersistEntitySerializer.ReadPersistEntity<LocationType>(stream);
			_chanceOfDiscovery		= PersistEntitySerializer.ReadInt32(stream);
			_explorationDifficulty	= PersistEntitySerializer.ReadInt32(stream);
			_discoveryStory			= PersistEntitySerializer.ReadPersistEntity<Story>(stream);
			_items					= PersistEntitySerializer.ReadPersistEntityList<ItemInstance>(stream);
			_monsters				= PersistEntitySerializer.ReadPersistEntityList<Monster>(stream);
			_abilities				= PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
			_topics					= PersistEntitySerializer.ReadPersistEntityList<Topic>(stream);

			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}

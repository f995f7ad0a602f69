/*
 * Records one item made from an Item template: a reference back to the template plus its own size,
 * concealability, quality, worth, legality, durability magnitude and maximum, abilities and
 * affinities. SaveToStream writes the scalar stats first, then the template reference and the two
 * lists, and LoadFromStream reads them back in that order after the NamedEntity fields. Nothing
 * here copies values from the template; whoever builds the instance fills in the stats.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// One item that exists in the game, made from an Item template. It keeps its own copy of the
	/// stats, which can change apart from the template's.
	/// </summary>
	[SerializableAttribute]
	public class ItemInstance : NamedEntity
	{
		/// <summary>
		/// Setting this does not add the instance to the template's Instances list, so the caller
		/// must keep both ends in step.
		/// </summary>
		private Item						_template;
		private int							_size;
		private int							_concealability;
		private int							_quality;
		private int							_worth;
		private bool						_illegal;
		private int							_durabilityMagnitude;
		private int							_durabilityMaximum;
		private IList<ItemAbility>			_abilities;
		private IList<Affinity>				_affinities;

		public	virtual Item Template
		{
			get { return _template; }
			set { _template = value; }
		}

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
		/// Abilities the instance got from its template, its finishing or an enchantment.
		/// </summary>
		public virtual IList<ItemAbility> Abilities
		{
			// Made empty on first read and returned as the stored list. It is separate from the
			// template's Abilities unless the setter was handed that same list.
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

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// Legality sits between worth and durability here, while Item writes durability first;
			// the read order in LoadFromStream must match this one exactly.
			PersistEntitySerializer.WriteInt32(_size, stream);
			PersistEntitySerializer.WriteInt32(_concealability, stream);
			PersistEntitySerializer.WriteInt32(_quality, stream);
			PersistEntitySerializer.WriteInt32(_worth, stream);
			PersistEntitySerializer.WriteBoolean(_illegal, stream);
			PersistEntitySerializer.WriteInt32(_durabilityMagnitude, stream);
			PersistEntitySerializer.WriteInt32(_durabilityMaximum, stream);

			PersistEntitySerializer.WritePersistEntity(_template, stream);
			// Both lists are written from their fields and may be null if they were never read or
			// set.
			PersistEntitySerializer.WritePersistEntityList<ItemAbility>(_abilities, stream);
			PersistEntitySerializer.WritePersistEntityList<Affinity>(_affinities, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_size					= PersistEntitySerializer.ReadInt32(stream);
			_concealability			= PersistEntitySerializer.ReadInt32(stream);
			_quality				= PersistEntitySerializer.ReadInt32(stream);
			_worth					= PersistEntitySerializer.ReadInt32(stream);
			_illegal				= PersistEntitySerializer.ReadBoolean(stream);
			_durabilityMagnitude	= PersistEntitySerializer.ReadInt32(stream);
			// Each ReadInt32 takes the next value in order, so swapping any two lines here would
			// load magnitude into maximum, or the like, with no error.
			_durabilityMaximum		= PersistEntitySerializer.ReadInt32(stream);

			_template				= PersistEntitySerializer.ReadPersistEntity<Item>(stream);
			_abilities				= PersistEntitySerializer.ReadPersistEntityList<ItemAbility>(stream);
			_affinities				= PersistEntitySerializer.ReadPersistEntityList<Affinity>(stream);
		}
	}
}

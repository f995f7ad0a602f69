using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A pheme, one part of a spell. It has effects of its own and is linked to spell types, each
	/// link saying whether it belongs to the type or opposes it.
	/// </summary>
	[SerializableAttribute]
	public class Pheme : NamedEntity
	{
		private string						_description;
		private IList<PhemeEffect>			_effects;
		private IList<PhemeSpellType>		_spellTypes;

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

		public virtual IList<PhemeEffect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<PhemeEffect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		/// <summary>
		/// The links to spell types, with their magnitude and opposition flag.
		/// </summary>
		public virtual IList<PhemeSpellType> SpellTypes
		{
			get
			{
				if (_spellTypes == null)
				{
					_spellTypes = new List<PhemeSpellType>();
				}
				return _spellTypes;
			}
			set { _spellTypes = value; }
		}

		/// <summary>
		/// The spell types themselves that the links in SpellTypes point at, built on each read.
		/// </summary>
		public virtual IList<SpellType> RealSpellTypes
		{
			get
			{
				List<SpellType> result = new List<SpellType>();
				foreach (PhemeSpellType phemeSpellType in SpellTypes)
				{
					if (phemeSpellType != null && phemeSpellType.SpellType != null)
					{
						result.Add(phemeSpellType.SpellType);
					}
				}
				return result;
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntityList<PhemeEffect>(_effects, stream);
			PersistEntitySerializer.WritePersistEntityList<PhemeSpellType>(_spellTypes, stream);

			if(!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_effects		= PersistEntitySerializer.ReadPersistEntityList<PhemeEffect>(stream);
			_spellTypes		= PersistEntitySerializer.ReadPersistEntityList<PhemeSpellType>(stream);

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

			if(PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}

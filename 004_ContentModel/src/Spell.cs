using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A spell: an action entity cast with a set of phemes, belonging to one or more spell types.
	/// </summary>
	[SerializableAttribute]
	public class Spell : ActionEntityBase
	{
		private IList<Pheme>				_phemes;
		private IList<SpellType>			_types;

		/// <summary>
		/// The phemes the spell needs; a caster must know all of them.
		/// </summary>
		public virtual IList<Pheme> Phemes
		{
			get
			{
				if (_phemes == null)
				{
					_phemes = new List<Pheme>();
				}
				return _phemes;
			}
			set { _phemes = value; }
		}

		public virtual IList<SpellType> Types
		{
			get
			{
				if (_types == null)
				{
					_types = new List<SpellType>();
				}
				return _types;
			}
			set { _types = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<Pheme>(_phemes, stream);
			PersistEntitySerializer.WritePersistEntityList<SpellType>(_types, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_phemes		= PersistEntitySerializer.ReadPersistEntityList<Pheme>(stream);
			_types		= PersistEntitySerializer.ReadPersistEntityList<SpellType>(stream);
		}
	}
}

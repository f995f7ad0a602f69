using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named dictionary entry that groups spells; phemes and affinities refer to it as well.
	/// </summary>
	[SerializableAttribute]
	public class SpellType : NamedEntity
	{
		private IList<Spell>				_spells;

		public virtual IList<Spell> Spells
		{
			get
			{
				if (_spells == null)
				{
					_spells = new List<Spell>();
				}
				// Destroyed spells are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<Spell>(_spells);
			}
			set { _spells = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<Spell>(_spells, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_spells = PersistEntitySerializer.ReadPersistEntityList<Spell>(stream);
		}
	}
}

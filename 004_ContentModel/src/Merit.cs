/*
 * Keeps a merit's prerequisite and ability list and persists both after the NamedEntity fields as
 * Guid references. Loading reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Collegiate merit: when its prerequisite holds, a college gains its abilities.
	/// </summary>
	[SerializableAttribute]
	public class Merit : NamedEntity
	{
		private Prerequisite						_prerequisite;
		private IList<Ability>						_abilities;

		public virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual IList<Ability> Abilities
		{
			get
			{
				// A null list becomes an empty one on first get. This covers a new merit and a
				// list read back from a count of -1. Until the getter runs, _abilities stays null
				// and SaveToStream writes -1.
				if (_abilities == null)
				{
					_abilities = new List<Ability>();
				}
				return _abilities;
			}
			set { _abilities = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// This write order must match LoadFromStream.
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WritePersistEntityList<Ability>(_abilities, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_prerequisite = PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_abilities = PersistEntitySerializer.ReadPersistEntityList<Ability>(stream);
		}
	}
}

/*
 * Named entity that owns a list of monsters, persisted as one entity list after the base
 * named-entity data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace ContentModel
{
	[SerializableAttribute]
	public class MonsterType : NamedEntity
	{
		private IList<Monster>				_monsters;

        public  virtual IList<Monster> Monsters
		{
			get
			{
				if (_monsters == null)
				{
					_monsters = new List<Monster>();
				}
				// After a missing list is replaced by an empty one, the getter returns it passed
				// through PersistEntity.FilterDestroyed, while SaveToStream writes the unfiltered
				// backing list.
				return PersistEntity.FilterDestroyed<Monster>(_monsters);
			}

			set { _monsters = value; }
		}

		public override void SaveToStream( Stream stream )
		{
			base.SaveToStream( stream );
			PersistEntitySerializer.WritePersistEntityList<Monster>(_monsters, stream );
		}

		public override void LoadFromStream( Stream stream )
		{
			base.LoadFromStream( stream );
			_monsters 			= PersistEntitySerializer.ReadPersistEntityList<Monster>( stream );
		}
	}
}

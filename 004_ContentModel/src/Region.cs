/*
 * Named entity owning a list of locations, written and read as one entity list after the base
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
	public class Region : NamedEntity
	{
		private IList<Location>				_locations;

        public  virtual IList<Location> Locations
		{
			get
			{
				if (_locations == null)
				{
					_locations = new List<Location>();
				}
				// Unlike MonsterType, the stored list itself is returned unfiltered, so changes
				// made through this property reach what SaveToStream writes.
				return _locations;
			}

			set { _locations = value; }
		}

		public override void SaveToStream( Stream stream )
		{
			base.SaveToStream( stream );
			PersistEntitySerializer.WritePersistEntityList<Location>( _locations, stream );
		}

		public override void LoadFromStream( Stream stream )
		{
			base.LoadFromStream( stream );
			_locations = PersistEntitySerializer.ReadPersistEntityList<Location>( stream );
		}
	}
}

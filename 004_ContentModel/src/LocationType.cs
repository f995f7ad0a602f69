/*
 * Named entity type with no members of its own beyond NamedEntity.
 */
using System;

using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace ContentModel
{
	[SerializableAttribute]
	public class LocationType : NamedEntity
	{
		public LocationType()
		{
		}
	}
}

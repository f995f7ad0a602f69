/*
 * Persistent entity type with no members of its own beyond PersistEntity.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class Geas : PersistEntity
	{
		public Geas()
		{
		}
	}
}

/*
 * Named entity type that adds no fields or behaviour beyond NamedEntity.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class CliqueName : NamedEntity
	{
		public CliqueName()
		{
		}
	}
}

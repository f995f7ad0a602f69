/*
 * Persistent entity carrying a nullable long id exposed as RefPersistEntityId.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class PersistEntityRef : PersistEntity
	{
		private long?	_refEntityId;

		public	virtual long? RefPersistEntityId
		{
			get { return _refEntityId; }
			set { _refEntityId = value;}
		}
	}
}

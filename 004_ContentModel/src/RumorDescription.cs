using System;

namespace ContentModel
{
	/// <summary>
	/// A rumor entry that actions, attributes and monsters list; it holds no fields of its own.
	/// </summary>
	[SerializableAttribute]
	public class RumorDescription : PersistEntity
	{
	}
}

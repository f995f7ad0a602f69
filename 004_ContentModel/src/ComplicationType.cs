using System;

namespace ContentModel
{
	/// <summary>
	/// Named dictionary entry for kinds of complication, with no fields of its own.
	/// </summary>
	[SerializableAttribute]
	public class ComplicationType : NamedEntity
	{
	}
}

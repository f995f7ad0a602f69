using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named kind of familiar.
	/// </summary>
	[SerializableAttribute]
	public class FamiliarType : NamedEntity
	{
	}
}

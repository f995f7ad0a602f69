using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named group of backgrounds offered during character creation.
	/// </summary>
	[SerializableAttribute]
	public class BackgroundType : NamedEntity
	{
	}
}

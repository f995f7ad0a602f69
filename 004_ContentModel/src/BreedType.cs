using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named breed of familiar.
	/// </summary>
	[SerializableAttribute]
	public class BreedType : NamedEntity
	{
	}
}

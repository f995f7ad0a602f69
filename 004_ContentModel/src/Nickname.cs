using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Nickname that effects can add to a character.
	/// </summary>
	[SerializableAttribute]
	public class Nickname : NamedEntity
	{
	}
}

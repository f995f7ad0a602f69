using System;

namespace ContentModel
{
	/// <summary>
	/// A named piece of lore; story links and the information screens show its text, and some
	/// entries are looked up by their exact name.
	/// </summary>
	[SerializableAttribute]
	public class Lore : NamedText
	{
	}
}

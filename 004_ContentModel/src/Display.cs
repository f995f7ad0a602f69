using System;

namespace ContentModel
{
	/// <summary>
	/// A named text that a Display effect shows to the player as a message.
	/// </summary>
	[SerializableAttribute]
	public class Display : NamedText
	{
	}
}

using System;

namespace ContentModel
{
	/// <summary>
	/// The target's side of a roll.
	/// </summary>
	[SerializableAttribute]
	public class RollTarget : RollContext
	{
	}
}

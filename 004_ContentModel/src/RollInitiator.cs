using System;

namespace ContentModel
{
	/// <summary>
	/// The initiator's side of a roll.
	/// </summary>
	[SerializableAttribute]
	public class RollInitiator : RollContext
	{
	}
}

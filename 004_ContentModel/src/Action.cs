using System;

namespace ContentModel
{
	/// <summary>
	/// A plain action an actor can take, such as resting or a duel move; all its data is in
	/// ActionEntityBase.
	/// </summary>
	[SerializableAttribute]
	public class Action : ActionEntityBase
	{
	}
}

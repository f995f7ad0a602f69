using System;

namespace ContentModel
{
	/// <summary>
	/// How a roll bonus counts: a fixed Magnitude, the number of an item the owner holds, or a
	/// value granted when the owner Has an entity. Stored as one byte.
	/// </summary>
	public enum RollBonusType
	{
		Magnitude,
		ItemCount,
		Has
	}
}

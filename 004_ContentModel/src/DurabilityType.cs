using System;

namespace ContentModel
{
	/// <summary>
	/// How an item's durability behaves: Used items wear by one point on each inventory update.
	/// </summary>
	public enum DurabilityType
	{
		Finite,
		Replenishable,
		Used
	}
}

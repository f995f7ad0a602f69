using System;

namespace ContentModel
{
	/// <summary>
	/// How an action's duration is counted: Cast in combat ticks, otherwise on the game timer.
	/// Stored as one byte.
	/// </summary>
	public enum DurationType
	{
		Cast,
		OneTurn
	}
}

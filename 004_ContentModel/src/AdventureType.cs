using System;

namespace ContentModel
{
	/// <summary>
	/// Marks the special adventures the story system looks up by kind. An ordinary adventure
	/// keeps the default 0, which is none of these.
	/// </summary>
	public enum AdventureType
	{
		Court		= 1,
		End			= 2,
		Initiate	= 3,
	}
}

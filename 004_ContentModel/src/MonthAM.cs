using System;

namespace ContentModel
{
	/// <summary>
	/// Month of a calendar date, numbered as in the common calendar.
	/// </summary>
	public enum MonthAM
	{
		June		= 6,
		September	= 9
	}
}

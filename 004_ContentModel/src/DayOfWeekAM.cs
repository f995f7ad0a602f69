using System;

namespace ContentModel
{
	/// <summary>
	/// Weekday of a calendar date; none marks a day outside the week, shown by its own name.
	/// </summary>
	public enum DayOfWeekAM
	{
		none		= 0,
		Monday		= 1,
		Tuesday		= 2,
		Wednesday	= 3,
		Thursday	= 4,
		Friday		= 5,
		Saturday	= 6,
		Sunday		= 7
	}
}

using System;

namespace ContentModel
{
	/// <summary>
	/// Day of the month of a calendar date; the value is the day's number, which the clock shows.
	/// OneDay is the first day of any month; Day45, the day the study year starts, is the first day
	/// of autumn, as the calendar's months hold 30 days.
	/// </summary>
	public enum DaysAM
	{
		FirstAutumn		= 1,
		EighthAutumn	= 8,
		FifteenDay		= 15,
		Day20			= 20,
		Days28			= 28,
		OneDay			= FirstAutumn,
		Day45			= FirstAutumn
	}
}

using System;

namespace ContentModel
{
	/// <summary>
	/// Day of the month of a calendar date; the value is the day's number, which the clock shows.
	/// </summary>
	public enum DaysAM
	{
		FirstAutumn		= 1,
		EighthAutumn	= 8,
		FifteenDay		= 15,
		Day20			= 20,
		Days28			= 28
	}
}

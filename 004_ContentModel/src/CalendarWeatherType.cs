using System;

namespace ContentModel
{
	/// <summary>
	/// How a calendar weather entry picks the day's weather: the default weather type, one exact
	/// type, or a roll over weighted chances.
	/// </summary>
	public enum CalendarWeatherType
	{
		Default,
		Exact,
		Chances
	}
}

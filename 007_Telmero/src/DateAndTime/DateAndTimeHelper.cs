/*
 * Does calendar arithmetic for a game calendar of 12 months of 30 days. Each day has four phases,
 * and Night is split into three ticks, giving six ticks per day. Dates come from the repository as
 * a table, and a date's index in Dates is its day of year. AddDays converts through that index and
 * carries whole years. AddPhases and AddTicks are built on AddDays, and GetGeneralTime places a
 * calendar date within a year of the game's study start.
 */
using System;
using System.Collections.Generic;

using Storage;
using Telmero.DateAndTime;
using Telmero.Storage;


namespace Telmero.DateAndTime
{
	[Serializable]
	public static class DateAndTimeHelper
	{
		#region Member Constants

		[NonSerialized]
		private const int MorningTickNumber = 1;
		[NonSerialized]
		private const int AfternoonTickNumber = 1;
		[NonSerialized]
		private const int EveningTickNumber = 1;
		/// <summary>
		/// Night has three ticks and every other phase has one, so DayTickNumber comes to 6.
		/// </summary>
		[NonSerialized]
		private const int NightTickNumber = 3;
		[NonSerialized]
		private const int DayTickNumber = MorningTickNumber + AfternoonTickNumber + EveningTickNumber + NightTickNumber;
		[NonSerialized]
		public const int NumberOfPhasesInDay = 4;
		[NonSerialized]
		private const int NumberOfDaysInMonth = 30;
		/// <summary>
		/// The year has 360 days. AddDays indexes Dates up to 359, so the table needs that many
		/// entries in year order.
		/// </summary>
		[NonSerialized]
		private const int NumberOfDaysInYear = 12 * NumberOfDaysInMonth;

		#endregion

		/// <summary>
		/// Built once, on first use of the class, from the repository's DateAM list.
		/// </summary>
		private static readonly InnerDateStorage _innerDataStorage =
			new InnerDateStorage(Repository.GetList<ContentModel.DateAM>(null));

		public static ContentModel.DateAM[] Dates { get { return _innerDataStorage.Dates; } }

		public static ContentModel.MonthAM[] GetMonthList()
		{
			return _innerDataStorage.GetMonthList();
		}

		public static ContentModel.DateAM[] GetDays(ContentModel.MonthAM month)
		{
			return _innerDataStorage.GetDays(month);
		}

		public static ContentModel.DateAM GetDate(ContentModel.MonthAM month, ContentModel.DaysAM day)
		{
			return _innerDataStorage.GetDate(month, day);
		}

		/// <summary>
		/// Checks membership in the week that contains the day after the game's current time, not
		/// the current day itself.
		/// </summary>
		public static bool IsInCurrentWeek(GeneralTime dateTime)
		{
			foreach (GeneralTime students in GetWeekDays(DateAndTimeHelper.AddDays(Repository.Game.NowDateTime, 1)))
			{
				if (students == dateTime) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Splits the month's day list at Mondays, ignoring a Monday among the first three days and
		/// any Monday after the third counted one. It then returns every day of the week that holds
		/// the given date.
		/// </summary>
		public static List<GeneralTime> GetWeekDays(GeneralTime dateTime)
		{
			List<GeneralTime> weekDays = new List<GeneralTime>();

			ContentModel.DateAM[] monthDays = GetDays(dateTime.Date.Month);

			int mondayOne = 0,
				mondayTwo = 0,
				mondayThree = 0,
				currentDateIndex = 0;

			for (int i = 0; i < monthDays.Length; i++)
			{

				// Example: Mondays at indices 1, 8, 15, 22 and 29. Index 1 is skipped, the counted
				// Mondays are 8, 15 and 22, and 29 is ignored. The last week therefore runs from
				// 22 to 29.
				if (monthDays[i].DayOfWeek == ContentModel.DayOfWeekAM.Monday && i < 3) { continue; }
				if (monthDays[i].DayOfWeek == ContentModel.DayOfWeekAM.Monday && mondayOne == 0) { mondayOne = i; }
				else if (monthDays[i].DayOfWeek == ContentModel.DayOfWeekAM.Monday && mondayTwo == 0) { mondayTwo = i; }
				else if (monthDays[i].DayOfWeek == ContentModel.DayOfWeekAM.Monday && mondayThree == 0) { mondayThree = i; }

				// A date not found in the month leaves the index at 0, which selects the first
				// week.
				if (monthDays[i] == dateTime.Date) { currentDateIndex = i; }
			}

			// defining current week
			int startWeekNumber = Int32.MaxValue;
			int endWeekNumber = Int32.MaxValue;

			// If no qualifying Monday exists, all three stay 0 and only the final branch matches,
			// so the whole month is returned.
			if (currentDateIndex < mondayOne)
			{
				startWeekNumber = 0;
				endWeekNumber = mondayOne - 1;
			}
			else if (currentDateIndex >= mondayOne && currentDateIndex < mondayTwo)
			{
				startWeekNumber = mondayOne;
				endWeekNumber = mondayTwo - 1;
			}
			else if (currentDateIndex >= mondayTwo && currentDateIndex < mondayThree)
			{
				startWeekNumber = mondayTwo;
				endWeekNumber = mondayThree - 1;
			}
			else
			{
				startWeekNumber = mondayThree;
				endWeekNumber = monthDays.Length - 1;
			}


			int iterator = startWeekNumber;

			while (iterator <= endWeekNumber)
			{
				// Each day is returned at the Morning phase in the input date's year.
				weekDays.Add(new GeneralTime(dateTime.Year, monthDays[iterator], ContentModel.PhaseAM.Morning));
				iterator++;
			}

			return weekDays;
		}

		/// <summary>
		/// Extension method that treats Monday through Friday as workdays. IsHolyday is its
		/// negation.
		/// </summary>
		public static bool IsWorkday(this GeneralTime dateTime)
		{
			return dateTime.Date.DayOfWeek == ContentModel.DayOfWeekAM.Monday ||
				dateTime.Date.DayOfWeek == ContentModel.DayOfWeekAM.Tuesday ||
				dateTime.Date.DayOfWeek == ContentModel.DayOfWeekAM.Wednesday ||
				dateTime.Date.DayOfWeek == ContentModel.DayOfWeekAM.Thursday ||
				dateTime.Date.DayOfWeek == ContentModel.DayOfWeekAM.Friday;
		}

		public static bool IsHolyday(GeneralTime dateTime)
		{
			return !IsWorkday(dateTime);
		}

		public static bool IsMonthFirstDay(GeneralTime dateTime)
		{
			return GetDays(dateTime.Date.Month)[0] == dateTime.Date;
		}

		public static bool IsMonthLastDay(GeneralTime dateTime)
		{
			ContentModel.DateAM[] dates = GetDays(dateTime.Date.Month);
			return dates[dates.Length - 1] == dateTime.Date;
		}

		/// <summary>
		/// Puts the date in the current year, then moves it one year forward if it falls before the
		/// study start. It then moves it one year back if it falls more than a year after the study
		/// start. Each direction shifts by at most one year.
		/// </summary>
		public static GeneralTime GetGeneralTime(this ContentModel.DateAM date)
		{
			// if date not satisfy current year, but satisfies the next or prev year.

			GeneralTime generalTime = new GeneralTime(
				Repository.Game.DateAndTimeSystem.CurrentDateTime.Year,
				date,
				ContentModel.PhaseAM.Morning);

			if (generalTime < Repository.Game.DateAndTimeSystem.StudyBeginDateTime)
			{
				generalTime = AddYears(generalTime, 1);
			}

			if (generalTime > AddYears(Repository.Game.DateAndTimeSystem.StudyBeginDateTime, 1))
			{
				generalTime = AddYears(generalTime, -1);
			}

			return generalTime;
		}

		public static GeneralTime AddYears(GeneralTime dateTime, int years)
		{
			return new GeneralTime(dateTime.Year + years, dateTime.Date, dateTime.Phase);
		}

				public static GeneralTime AddMonths(GeneralTime dateTime, int months)
		{
			// Months are a flat 30 days here, so this is months × 30 days, not a step through the
			// month table.
			if (months == 0) { return new GeneralTime(dateTime); }
			return AddDays(dateTime, months * NumberOfDaysInMonth);
		}

		public static GeneralTime AddDays(this GeneralTime dateTime, int days)
		{
			if (days == 0) { return new GeneralTime(dateTime); }

			int resultYear = dateTime.Year;
			ContentModel.DateAM resultDate = dateTime.Date;

			// Whole years are split off first, then the remainder moves the day index with one
			// carry. Example: index 350 + 15 gives 365, so the result is the next year, Dates[5].
			// Example: index 3 − 10 gives −7, so the result is the previous year, Dates[353]. C#
			// division truncates toward zero, so the remainder keeps the sign of days.
			resultYear += days / NumberOfDaysInYear;

			int diff = days % NumberOfDaysInYear;

			int resultDayOfYear = DayOfYear(resultDate) + diff;

			if (resultDayOfYear < 0) // поместился в предыдущий год
			{
				resultYear--;
				resultDate = Dates[resultDayOfYear + NumberOfDaysInYear];
			}
			else if (resultDayOfYear >= NumberOfDaysInYear) // поместился в следующий год
			{
				resultYear++;
				resultDate = Dates[resultDayOfYear - NumberOfDaysInYear];
			}
			else
			{
				resultDate = Dates[resultDayOfYear];
			}

			// Phase and tick pass through unchanged; only the year and date move.
			return new GeneralTime(resultYear, resultDate, dateTime.Phase, dateTime.Tick);
		}

		public static GeneralTime AddPhases(GeneralTime dateTime, int phases)
		{
			// Uses the default that lands on the last tick of the resulting phase.
			return AddPhases(dateTime, phases, true);
		}

		public static GeneralTime AddPhases(GeneralTime dateTime, int phases, bool moveToEndTick)
		{
			if (phases == 0) { return new GeneralTime(dateTime); }

			ContentModel.PhaseAM resultPhase;
			int resultTick;

			// Whole days are taken as phases / 4 first. The remainder is added to the phase value,
			// and any overflow past Night or underflow below Morning wraps into the next or
			// previous day.
			int diff = phases % NumberOfPhasesInDay;
			GeneralTime date = AddDays(dateTime, phases / NumberOfPhasesInDay);

			int phaseSum = (int)date.Phase + diff;
			if (phaseSum < (int)ContentModel.PhaseAM.Morning)
			{
				date = AddDays(date, -1);
				resultPhase = (ContentModel.PhaseAM)((byte)ContentModel.PhaseAM.Night + phaseSum);
				
			}
			else if (phaseSum > (int)ContentModel.PhaseAM.Night)
			{
				date = AddDays(date, 1);
				resultPhase = (ContentModel.PhaseAM)((byte)phaseSum - (byte)ContentModel.PhaseAM.Night);
			}
			else
			{
				resultPhase = (ContentModel.PhaseAM)phaseSum;
			}

			// When true, the tick becomes the phase's last tick (3 for Night, 1 otherwise). When
			// false, the tick is set to the numeric value of Morning, which serves as the first
			// tick.
			if (moveToEndTick) {
				resultTick = GetPhaseTickNumber(resultPhase);
			}
			else {
				resultTick = (int)ContentModel.PhaseAM.Morning;
			}

			return new GeneralTime(date.Year, date.Date, resultPhase, resultTick);
		}

		public static GeneralTime AddTicks(GeneralTime dateTime, int ticks)
		{
			if (ticks == 0) { return new GeneralTime(dateTime); }

			// Example: 13 ticks gives 2 days plus 1 single step. −13 ticks gives −2 days plus 1
			// backward step.
			int diff = ticks % DayTickNumber;

			GeneralTime result = AddDays(dateTime, ticks / DayTickNumber);

			for (int i = 0; i < Math.Abs(diff); i++)
			{
				if (diff > 0) { result = IncreaseTick(result); }
				else { result = DecreaseTick(result); }
			}

			return result;
		}

		public static GeneralTime IncreaseTick(GeneralTime dateTime)
		{
			switch (dateTime.Phase)
			{
				case ContentModel.PhaseAM.Morning:
				case ContentModel.PhaseAM.Afternoon:
				case ContentModel.PhaseAM.Evening:
					{
						// Single-tick phases move straight to the next phase at its first tick.
						return AddPhases(dateTime, 1, false);
					}
				case ContentModel.PhaseAM.Night:
					{
						// Night advances one tick at a time, and after its third tick it moves on
						// to the next day's Morning.
						if (dateTime.Tick == NightTickNumber) { return AddPhases(dateTime, 1, false); }
						return new GeneralTime(dateTime.Year, dateTime.Date, dateTime.Phase, dateTime.Tick + 1);
					}
				default: throw new ArgumentOutOfRangeException(dateTime.Phase.ToString());
			}
		}

		public static GeneralTime DecreaseTick(GeneralTime dateTime)
		{
			switch (dateTime.Phase)
			{
				case ContentModel.PhaseAM.Morning:
				case ContentModel.PhaseAM.Afternoon:
				case ContentModel.PhaseAM.Evening:
					{
						// Backing out of a phase lands on the previous phase's last tick, so
						// stepping back from Morning enters the prior Night at tick 3.
						return AddPhases(dateTime, -1);
					}
				case ContentModel.PhaseAM.Night:
					{
						// Night's first tick is detected by comparing against the numeric value of
						// Morning, the same value AddPhases uses for a first tick.
						if (dateTime.Tick == (byte)ContentModel.PhaseAM.Morning) { return AddPhases(dateTime, -1); }
						return new GeneralTime(dateTime.Year, dateTime.Date, dateTime.Phase, dateTime.Tick - 1);
					}
				default: throw new ArgumentOutOfRangeException(dateTime.Phase.ToString());
			}
		}

		public static GeneralTime GetVariatedDate(GeneralTime dateTime, int variance)
		{
			// The offset is drawn from −variance to variance inclusive, because the upper bound
			// passed to Next is exclusive.
			return AddDays(dateTime, RandomGenerator.Next(-variance, variance + 1));
		}

		public static int GetDayIndex(GeneralTime dateTime) 
		{ 
			// Gives a linear day count, so the difference between two indices is a difference in
			// days.
			return dateTime.Year * NumberOfDaysInYear + DayOfYear(dateTime.Date); 
		}

		public static int GetPhaseTickNumber(ContentModel.PhaseAM phase)
		{
			switch (phase)
			{
				case ContentModel.PhaseAM.Morning: { return MorningTickNumber; };
				case ContentModel.PhaseAM.Afternoon: { return AfternoonTickNumber; };
				case ContentModel.PhaseAM.Evening: { return EveningTickNumber; };
				case ContentModel.PhaseAM.Night: { return NightTickNumber; };
				default: throw new ArgumentOutOfRangeException(phase.ToString());
			}
		}

		public static int DayCountBetweenDates(GeneralTime firstDateTime, GeneralTime secondDateTime)
		{
			// The result is signed. Example: day 10 to day 40 of the same year gives 30; the
			// reverse order gives −30.
			return (secondDateTime.Year - firstDateTime.Year) * NumberOfDaysInYear
				 + DayOfYear(secondDateTime.Date) - DayOfYear(firstDateTime.Date);
		}

		public static int DayOfYear(ContentModel.DateAM date)
		{
			// Linear search using Equals; returns −1 when the date is not in the table.
			for (int i = 0; i < Dates.Length; i++)
			{
				if (date.Equals(Dates[i])) { return i; }
			}

			return -1;
		}
	}
}

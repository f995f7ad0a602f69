using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;

namespace Storage
{
	/// <summary>
	/// The calendar's dates sorted by Order, with their months and the days of each month in the
	/// same order.
	/// </summary>
	public class InnerDateStorage
	{
		private DateAM[]						_dates;
		private MonthAM[]						_months;
		private Dictionary<MonthAM, DateAM[]>	_monthDays;

		/// <summary>
		/// Dates with equal Order keep the order they were given in.
		/// </summary>
		public InnerDateStorage(IEnumerable<DateAM> dates)
		{
			if (dates == null)
				throw new ArgumentNullException("dates");

			// OrderBy is a stable sort.
			_dates = dates.OrderBy(date => date.Order).ToArray();

			// Months come in the order of their first day.
			List<MonthAM> months = new List<MonthAM>();
			Dictionary<MonthAM, List<DateAM>> monthDays = new Dictionary<MonthAM, List<DateAM>>();
			foreach (DateAM date in _dates)
			{
				List<DateAM> days;
				if (!monthDays.TryGetValue(date.Month, out days))
				{
					days = new List<DateAM>();
					monthDays.Add(date.Month, days);
					months.Add(date.Month);
				}
				days.Add(date);
			}

			_months = months.ToArray();
			_monthDays = new Dictionary<MonthAM, DateAM[]>();
			foreach (KeyValuePair<MonthAM, List<DateAM>> pair in monthDays)
			{
				_monthDays.Add(pair.Key, pair.Value.ToArray());
			}
		}

		/// <summary>
		/// All dates of the year, sorted by Order; the index is the day of the year.
		/// </summary>
		public DateAM[] Dates
		{
			get { return _dates; }
		}

		public MonthAM[] GetMonthList()
		{
			return _months;
		}

		/// <summary>
		/// The month's dates sorted by Order; empty for a month with no dates.
		/// </summary>
		public DateAM[] GetDays(MonthAM month)
		{
			DateAM[] days;
			if (_monthDays.TryGetValue(month, out days))
			{
				return days;
			}
			return new DateAM[0];
		}

		/// <summary>
		/// Returns null when the month has no such day.
		/// </summary>
		public DateAM GetDate(MonthAM month, DaysAM day)
		{
			foreach (DateAM date in GetDays(month))
			{
				if (date.Day == day)
				{
					return date;
				}
			}
			return null;
		}
	}
}

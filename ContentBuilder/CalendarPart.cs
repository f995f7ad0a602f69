/*
 * Adds one DateAM for each day of a twelve-month, thirty-day calendar, keyed "Date.month.day",
 * with a running order from 0 that also sets each date's weekday.
 */
using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        private static readonly string[] MonthNames = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        /// <summary>
        /// The calendar: twelve months of thirty days, the first day a Monday.
        /// </summary>
        private void Add00CalendarPart()
        {
            int order = 0;
            for (int month = 1; month <= 12; month++)
            {
                for (int day = 1; day <= 30; day++)
                {
                    // The order runs 0 to 359 across all months.
                    int dayOrder = order++;
                    Add<DateAM>("Date." + month + "." + day, p =>
                    {
                        p.Month = (MonthAM)month;
                        p.Day = (DaysAM)day;
                        // Weekdays cycle through 1 to 7: Jan 8 has order 7, so 7 % 7 + 1 gives 1,
                        // the same weekday as Jan 1.
                        p.DayOfWeek = (DayOfWeekAM)(dayOrder % 7 + 1);
                        p.Order = dayOrder;
                        p.DayName = day.ToString();
                        // The month runs from 1, but the array index starts at 0.
                        p.ShortMonth = MonthNames[month - 1];
                    });
                }
            }
        }
    }
}

/*
 * Turns an action into a foreground brush. It asks the game's action system how hard the action is
 * to execute and maps that difficulty level to a colour. Convert passes the binding parameter
 * along only when it is an ActionSchedulerItem, and ConvertBack always returns null.
 */
namespace Telmero.UI.Utilities
{
    using System;
    using System.Globalization;
    
    using Telmero.Common;
    using Telmero.Storage;
    using Telmero.Wrappers;
	using Telmero.Scheduler;
	using System.Windows.Media;
	using Telmero.DateAndTime;

    public sealed class DifficultForegroundConverter : System.Windows.Data.IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ActionEx action = value as ActionEx;
			// A null or non-action value is coloured as None, which falls through to the grey
			// default.
			if (action == null)
				return DifficultForegroundConverter.GetExitBrush(ActionDifficult.None);

			// The `as` cast turns any parameter that is not an ActionSchedulerItem into null
			// before it reaches the action system.
			var execDifficult = Storage.Repository.Game.ActionSystem.GetExecutionDifficult(action, parameter as ActionSchedulerItem);
			return DifficultForegroundConverter.GetExitBrush(execDifficult);
		}

		private ContentModel.PhaseAM TryGetPhase()
		{
			Telmero.Scheduler.ActionScheduler scheduler = Storage.Repository.Game.ActionScheduler;
			// Reads tomorrow's schedule for the player. It adds one day to the game's current
			// date-time, keeps only the date, and converts that with GetGeneralTime before the
			// lookup.
			Telmero.Scheduler.ActionScheduleDay daySchedule = scheduler.GetDaySchedule(
					Storage.Repository.Game.SystemObjects.Player,
					DateAndTimeHelper.GetGeneralTime(DateAndTimeHelper.AddDays(Storage.Repository.Game.NowDateTime, 1).Date));

			return daySchedule.GetCurrentSelectionPhase();
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		/// <summary>
		/// Impossible and VeryDifficult share one colour. Every call builds a new brush except for
		/// Normal. Automatic, like None, gets the grey.
		/// </summary>
		public static Brush GetExitBrush(ActionDifficult difficult)
		{
			switch (difficult)
			{
				case ActionDifficult.Impossible:
				case ActionDifficult.VeryDifficult:
					return new SolidColorBrush(Color.FromRgb(18, 85, 0));

				case ActionDifficult.Hard:
					return new SolidColorBrush(Color.FromRgb(0, 35, 200));

				case ActionDifficult.Normal:
					return Brushes.Black;

				case ActionDifficult.Easy:
					return new SolidColorBrush(Color.FromRgb(185, 0, 0));

				case ActionDifficult.Trivial:
					return new SolidColorBrush(Color.FromRgb(120, 0, 125));
			}

			// Any difficulty value without a case above ends here.
			return new SolidColorBrush(Color.FromRgb(65, 65, 65));
		}
    }
}

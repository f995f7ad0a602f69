using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.DateAndTime;
using Telmero.Storage;

namespace Telmero.UI.Views.Calendar
{
    /// <summary>
    /// The player's schedule for one week, one CalendarDay per day, shown by the Scheduler. The
    /// week is the one holding the day after StartDate, as the game plans from tomorrow on.
    /// </summary>
    public partial class Calendar : UserControl
    {
        public Calendar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The scheduler hosting this calendar; it is told whether tomorrow is in the shown week.
        /// </summary>
        public Telmero.UI.Views.Scheduler.Scheduler Scheduler { get; set; }

        /// <summary>
        /// Null means the current game time.
        /// </summary>
        public GeneralTime StartDate { get; set; }

        /// <summary>
        /// A CommandParam holding a "GeneralTime" value sets StartDate; any other parameter shows
        /// the current week.
        /// </summary>
        public void Initialize(ICommandParam param)
        {
            var commandParam = param as CommandParam;
            StartDate = commandParam != null ? commandParam.GetValue("GeneralTime") as GeneralTime : null;
            Update();
        }

        /// <summary>
        /// UpdateCommand (a new day), SlotLoaded (a preset plan) and Refresh (a new time) rebuild the week.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.UpdateCommand:
                case CommandEnum.SlotLoaded:
                case CommandEnum.Refresh:
                    Update();
                    break;
            }
        }

        private void Update()
        {
            _days.Children.Clear();
            var player = Repository.Game.SystemObjects.Player;
            GeneralTime start = StartDate ?? Repository.Game.NowDateTime;
            bool showsTomorrow = false;
            int index = 0;
            foreach (GeneralTime date in DateAndTimeHelper.GetWeekDays(DateAndTimeHelper.AddDays(start, 1)))
            {
                if (DateAndTimeHelper.IsInCurrentWeek(date))
                    showsTomorrow = true;
                // Index is set before Day: the day passes it on to its slots when Day is set.
                var day = new CalendarDay { Index = index++ };
                day.Day = Repository.Game.ActionScheduler.GetDaySchedule(player, date);
                _days.Children.Add(day);
            }
            if (Scheduler != null)
                Scheduler.SetTodayVisibility(showsTomorrow ? Visibility.Visible : Visibility.Hidden);
        }
    }
}

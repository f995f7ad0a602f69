/*
 * Shows one schedule day. Setting Day recomputes the caption, its color and the feedback, illness
 * and marker visibility, then pushes Day and Index into the morning, day and evening items. Index
 * is copied to those items only inside Update, so it must be set before Day to reach them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telmero.Core.Data;
using Telmero.Core.Interfaces;
using Telmero.Rimbal;
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.DateAndTime;
using Telmero.Scheduler;
using Telmero.Storage;
using Telmero.Common.Commands;
using ContentModel;


namespace Telmero.UI.Views.Calendar
{
    /// <summary>
    /// Interaction logic for CalendarDay.xaml
    /// </summary>
    public partial class CalendarDay : UserControl
    {
        ActionScheduleDay _day;
 
        public CalendarDay()
        {
            InitializeComponent();
        }

        public ActionScheduleDay Day 
        { 
            get { return _day; }
            set { _day = value; Update(); }
        }

        public Int32 Index { get; set; }

        private void Update()
        {
            if (_day != null)
            {
                // Days earlier than the game's current time are disabled and instead show the
                // feedback button.
                Boolean enabled = _day.Date >= Repository.Game.NowDateTime;
                _grid.IsEnabled = enabled;
                // A date with no weekday (DayOfWeekAM.none) is captioned with its DayName and
                // drawn in blue. Saturday and Sunday are drawn in green, and every other day in
                // black.
                if (_day.Date.Date.DayOfWeek == DayOfWeekAM.none)
                {
                    dayCaption.DayName = _day.Date.Date.DayName +  "   ";
                }
                else
                {
                    dayCaption.DayName = _day.Date.Date.DayOfWeek + "   ";
                }
                dayCaption.Color = Brushes.Black;
                if (_day.Date.Date.DayOfWeek == DayOfWeekAM.none)
                {
                    dayCaption.Color = Brushes.Blue;
                }
                else if ((_day.Date.Date.DayOfWeek == DayOfWeekAM.Saturday) || (_day.Date.Date.DayOfWeek == DayOfWeekAM.Sunday))
                {
                    dayCaption.Color = Brushes.Green;
                }

                _feedback.Visibility = ((!enabled)) ? Visibility.Visible : Visibility.Hidden;
                // The illness marker appears only while the owner is ill and only on tomorrow,
                // meaning the current date plus one day.
                _illness.Visibility = (_day.Owner.IsIll && (_day.Date == DateAndTimeHelper.AddDays(DateAndTimeHelper.GetGeneralTime(Repository.Game.NowDateTime.Date), 1))) ? Visibility.Visible : Visibility.Hidden;
                // Adding the day to the full date-time and then keeping only the date gives the
                // same day as the illness check. For example, any time on day 5 marks day 6.
                GeneralTime greenDay = DateAndTimeHelper.AddDays(Repository.Game.NowDateTime, 1);
                GeneralTime greenDayDate = DateAndTimeHelper.GetGeneralTime(greenDay.Date);
                _markerNow.Visibility = ((_day.Date  == greenDayDate)) ? Visibility.Visible : Visibility.Hidden;
                 
            }
            else
            {
                // A null day clears the caption and hides feedback but leaves the illness and
                // marker visibility as they were.
                dayCaption.DayName = String.Empty;
                _feedback.Visibility = Visibility.Hidden;
            }
            // The items receive the day even when it is null.
            _morningItem.Day = Day;
            _morningItem.Index = Index;
            _dayItem.Day = Day;
            _dayItem.Index = Index;
            _eveningItem.Day = Day;
            _eveningItem.Index = Index;
        }

        private void _feedback_Click(object sender, RoutedEventArgs e)
        {
            // The day's date travels under the key "GeneralTime". The command is sent with no
            // source view.
            CommandParam parameter = new CommandParam();
            parameter.SetValue("GeneralTime", Day.Date);
            parameter.Identity = "GeneralTime";
            Command command = new Command();
            command.CommandKey = CommandEnum.ShowDayFeedback;
            command.Param = parameter;
            CommandDispatcher.Instance.SendCommand(null, command);
        }

    }
}

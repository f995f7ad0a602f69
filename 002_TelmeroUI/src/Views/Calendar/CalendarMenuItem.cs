using System;
using System.Windows.Controls;

using Telmero.Scheduler;
using ContentModel;

namespace Telmero.UI.Views.Calendar
{
    /// <summary>
    /// One slot of a CalendarDay: shows the action planned for its phase of the day. The phase
    /// follows the slot's Grid row in CalendarDay (row 0 morning, 1 afternoon, 2 evening).
    /// </summary>
    public class CalendarMenuItem : TextBlock
    {
        private ActionScheduleDay _day;

        /// <summary>
        /// Setting the day refreshes the text; null clears it.
        /// </summary>
        public ActionScheduleDay Day
        {
            get { return _day; }
            set { _day = value; Update(); }
        }

        /// <summary>
        /// The index of the day this slot belongs to, as CalendarDay hands it down.
        /// </summary>
        public Int32 Index { get; set; }

        public PhaseAM Phase
        {
            get
            {
                switch (Grid.GetRow(this))
                {
                    case 0:
                        return PhaseAM.Morning;
                    case 1:
                        return PhaseAM.Afternoon;
                    default:
                        return PhaseAM.Evening;
                }
            }
        }

        private void Update()
        {
            ActionSchedulerItem item = _day != null ? _day.GetSchedulerItem(Phase) : null;
            Text = (item != null && item.Action != null) ? item.Action.GameDisplayName : String.Empty;
        }
    }
}

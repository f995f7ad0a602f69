/*
 * Shows a character's display name and that character's schedule for the day after the current
 * game date. SetDataObject fills both views, or clears them when given null; SetIndex only passes
 * an index on to the calendar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.UI.Controls;
using ContentModel;

namespace Telmero.UI.Views.CharacterControlScheduler
{
    /// <summary>
    /// Interaction logic for CharacterCalendarDay.xaml
    /// </summary>
    public partial class CharacterCalendarDay : UserControl
    {
        PersonalizedActor _character;

        public CharacterCalendarDay()
        {
            InitializeComponent();
        }

        public void SetDataObject(PersonalizedActor character)
        {
            _character =character;

            if (_character != null)
            {
                this.characterName.Text = _character.GameDisplayName;

                // The date comes from the game clock, not the system clock, so the calendar shows
                // the game's next day.
                GeneralTime dt = DateAndTimeHelper.AddDays(Repository.Game.NowDateTime, 1);

                // The actor must actually be a Character, because the direct cast throws
                // otherwise.
                this.calendar.Day = Repository.Game.ActionScheduler.GetDaySchedule((Character)_character, dt);
            }
            else
            {
                // Clearing both views keeps a previous character's name and schedule from staying
                // on screen.
                this.characterName.Text = "";
                this.calendar.Day = null;
            }
        }

        public void SetIndex(int index)
        {
            this.calendar.Index = index;
        }
    }
}

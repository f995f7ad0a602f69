using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Storage;
using ContentModel;

namespace Telmero.UI.Views.CharacterControlScheduler
{
    /// <summary>
    /// Shows, one row per character, the next day's schedule of every character the player
    /// controls at present.
    /// </summary>
    public partial class CharacterControlScheduler : UserControl, IContentView
    {
        public CharacterControlScheduler()
        {
            InitializeComponent();
        }

        #region IContentView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.CharacterControlScheduler; }
        }

        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return _scrollViewer.VerticalOffset; }
            set { _scrollViewer.ScrollToVerticalOffset(value); }
        }

        /// <summary>
        /// Refresh (a new time shown) and UpdateCommand (a new day) rebuild the rows, since both
        /// the controlled characters and their schedules may have changed.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.Refresh:
                case CommandEnum.UpdateCommand:
                    Update();
                    break;
            }
        }

        public void Initialize(ICommandParam param)
        {
            Update();
        }

        #endregion

        /// <summary>
        /// Only Characters get a row: the day control reads the schedule of a Character. The index
        /// is set before the character, as the day control reads it when the day is assigned.
        /// </summary>
        private void Update()
        {
            _days.Children.Clear();
            Player player = Repository.Game.SystemObjects.Player;
            int index = 0;
            foreach (PersonalizedActor slave in Repository.Game.CharacterSystem.ControlSystem.GetSlaveList(player))
            {
                if (!(slave is Character) || slave == player)
                    continue;
                var day = new CharacterCalendarDay();
                day.SetIndex(index++);
                day.SetDataObject(slave);
                _days.Children.Add(day);
            }
        }
    }
}

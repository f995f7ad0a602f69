/*
 * Shows feedback for one game date, held in _feedbackTime, which Initialize takes from a command
 * parameter tagged "GeneralTime". On load it shows the morning, afternoon and evening rows only
 * when that period has a location and the date is today in game time; if all three are hidden, the
 * feedback area grows taller. Update-type commands refresh the embedded _feedback. The back button
 * sends the date back with a close command. Inventory buttons open a location inventory popup, and
 * unloading sends a command that clears it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.UI.Utilities;
using Telmero.Common.Commands;
using ICommand = Telmero.Common.Commands.ICommand;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.Feedback;
using Telmero.Storage;
using Telmero.DateAndTime;
using Telmero.UI.Views.LocationInventory;
using Telmero.UI.Views.Common;

namespace Telmero.UI.Views.Feedback
{
    /// <summary>
    /// Interaction logic for FeedbackControl.xaml
    /// </summary>
    public partial class FeedbackControl : UserControl, IContentView
    {
        /// <summary>
        /// Set only by Initialize; null when the parameter is not a CommandParam tagged
        /// "GeneralTime".
        /// </summary>
        GeneralTime _feedbackTime;

        public FeedbackControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Height used when at least one period row is visible; it becomes 445 below if all
            // three are hidden.
            _feedback.Height = 348;

            // Any exception is swallowed, so the remaining steps are skipped and the height stays
            // 348.
            try
            {
                if (ArtChache.CollegeBlazonCentralPanel != null)
                {
                    _blasonImage.Source = ArtChache.CollegeBlazonCentralPanel;
                }

                GeneralFeedbackInfo generalFeedbackInfo = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo(_feedbackTime);

                // Compares only the date part; for yesterday's feedback, all three rows stay
                // hidden even when locations exist.
                var now = Repository.Game.NowDateTime.Date == _feedbackTime.Date;

                if (generalFeedbackInfo.MorningLocation != null && now)
                {
                    _morning.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the row keeps its layout space.
                    _morning.Visibility = System.Windows.Visibility.Hidden;
                }

                if (generalFeedbackInfo.AfternoonLocation != null && now)
                {
                    _afternoon.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _afternoon.Visibility = System.Windows.Visibility.Hidden;
                }

                if (generalFeedbackInfo.EveningLocation != null && now)
                {
                    _evening.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _evening.Visibility = System.Windows.Visibility.Hidden;
                }

                if (_morning.Visibility == Visibility.Hidden &&
                   _afternoon.Visibility == Visibility.Hidden && _evening.Visibility == Visibility.Hidden)
                {
                    _feedback.Height = 445;
                }
            }
            catch
            { }
        }

        #region IContentView

        public ViewIdentity ViewIdentity
        {
            get { return Telmero.Common.View.ViewIdentity.FeedbackControl; }
        }

        public IViewState ViewState { get; set; }
        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        public void Initialize(Telmero.Common.Commands.ICommandParam param)
        {
            // Any other parameter type or identity resets the date to null rather than keeping the
            // previous one.
            if (param is CommandParam && (param as CommandParam).Identity == "GeneralTime")
            {
                _feedbackTime = (param as CommandParam).GetValue("GeneralTime") as GeneralTime;
            }
            else
            {
                _feedbackTime = null;
            }
        }

        public void Process(IView source, ICommand command)
        {
            // Each of these four commands only refreshes the feedback; all other commands are
            // ignored.
            switch (command.CommandKey)
            {
                case CommandEnum.ShowDayFeedback:
                case CommandEnum.ShowInfo:
                case CommandEnum.UpdateView:
                case CommandEnum.UpdateViewsEvent:
                    {
                        Update();
                        break;
                    }
            }
        }

        private void Update()
        {
            _feedback.Date = _feedbackTime;
            _feedback.Update();
        }

        #endregion

        private void _back_Click(object sender, RoutedEventArgs e)
        {
            // Реализуем возврат к предыдущему окну
            CommandParam p = new CommandParam();
            // Sends the date back under the same key and identity that Initialize checks, so a
            // receiver can read it the same way.
            p.SetValue("GeneralTime", _feedbackTime);
            p.Identity = "GeneralTime";

            CommandDispatcher.Instance.SendCommand(this,
                      new Command(CommandEnum.CLOSE_FEEDBACK_VIEW, p));
        }

        private void InventButton_Click(object sender, RoutedEventArgs e)
        {
            // The info is fetched again on each click rather than kept from load; a null result
            // does nothing.
            GeneralFeedbackInfo info = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo(_feedbackTime);

            if (info == null) 
                return;
            ContentModel.Location location = null;
            // The day button maps to the afternoon location.
            if (sender == inventDayButton)
            {
                location = info.AfternoonLocation;
            }
            if (sender == inventEveningButton)
            {
                location = info.EveningLocation;
            }
            if (sender == inventMorningButton)
            {
                location = info.MorningLocation;
            }
            // A period with no location opens nothing.
            if (location != null)
            {
                LocationInventory.LocationInventory inventControl = new LocationInventory.LocationInventory();
                inventControl.Location = location;
                var cmnd = new Command { CommandKey = CommandEnum.ShowPopup, 
                    Param = new EmbedParam(inventControl) };
                CommandDispatcher.Instance.SendCommand(this, cmnd);
            }
        }

        /// <summary>
        /// The popup is cleared with the same ShowPopup command used to open it, but with an empty
        /// EmbedParam.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Если это был инвент, удаляем его
            CommandDispatcher.Instance.SendCommand(this,
                new Command { CommandKey = CommandEnum.ShowPopup, 
                    Param = new EmbedParam(null) });
        }
    }
}

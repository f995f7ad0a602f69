/*
 * Wraps the calendar view as the scheduler content view and adds day advancing plus a link to
 * today's info. Process and Initialize are passed on to the calendar, which first receives a
 * reference back to this view. Advancing a day resolves the next day and sends a confirmation
 * dialog with the resulting choices and actions. The day only moves on when the dispatcher reports
 * success. The advance button stays disabled until GameController raises ActionCompleted, and it
 * is also disabled on load while scheduled AI actions run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.Common.Commands;
using ICommand = Telmero.Common.Commands.ICommand;
using Telmero.UI.Views.Calendar;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Feedback;

namespace Telmero.UI.Views.Scheduler
{
    public partial class Scheduler : UserControl, IContentView
    {
        public Scheduler()
        {
            InitializeComponent();
        }

        #region IContentView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Scheduler; }
        }

        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return 0.0d; }
            set { }
        }


        public void Process(IView source, ICommand command)
        {
            _calendar.Process(source, command);
        }

        public void Initialize(ICommandParam param)
        {
            // The back reference is set before calling Initialize, so the calendar already has its
            // scheduler during initialization.
            _calendar.Scheduler = this;
            _calendar.Initialize(param);
        }

        #endregion

        #region Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception during setup is swallowed, so a failure here leaves the button and
            // blazon image as they were.
            try
            {
                GameController.ActionCompleted += new EventHandler(GameController_ActionCompleted);
                button1.IsEnabled = !GameController.IsScheduleAIActionsRunning;
                if (ArtChache.CollegeBlazonCentralPanel != null)
                {
                    _blasonImage.Source = ArtChache.CollegeBlazonCentralPanel;
                }
            }
            catch { }
        }

        private void UserControl_Unloaded(object sender,  RoutedEventArgs e)
        {
            // Removing a new delegate for the same handler detaches the one added on load, because
            // delegates compare by target and method.
            GameController.ActionCompleted -= new EventHandler(GameController_ActionCompleted);
        }

        /// <summary>
        /// ResolveNextDay runs before the choices and actions are read, so the dialog shows the
        /// results for the day being resolved. The dialog's outcome is read from CommandResult
        /// right after SendCommand, so this code relies on the dialog finishing inside that call.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            GameController.ResolveNextDay();

            List<PlayerStepChoice> choices = GameController.GetChoicesForResolve();
            List<ActionEx> actions = GameController.GetActions();

            CommandDispatcher.Instance.SendCommand(this, new Command()
            {
                CommandKey = CommandEnum.ConfirmDialogShow,
                Param = new ConfirmationParam()
                {
                    Confirmations = choices,
                    Actions = actions,
                    IsAdditionalOptionsEnabled = true
                }
            });

            // If there is no CommonCommandResult or it reports no success, nothing changes and the
            // button stays enabled.
            if (CommandDispatcher.Instance.CommandResult is CommonCommandResult &&
                (CommandDispatcher.Instance.CommandResult as CommonCommandResult).Success)
            {
                button1.IsEnabled = false;
                GameController.NextDay();

                Command command = new Command(CommandEnum.UpdateCommand);
                // The calendar moves to the new game date before UpdateCommand is broadcast.
                _calendar.StartDate = Repository.Game.NowDateTime;
                CommandDispatcher.Instance.SendCommand(this, command);
            }
        }

        private void GameController_ActionCompleted(object sender, EventArgs e)
        {
            button1.IsEnabled = true;
        }

        #endregion

        public void SetTodayVisibility(Visibility visibility)
        {
            _opToday.Visibility = visibility;
        }

        /// <summary>
        /// Sends ShowInfo with a parameter named "GeneralTime" that holds the current game date and
        /// time.
        /// </summary>
        private void _opToday_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CommandParam param = new CommandParam();
            param.SetValue("GeneralTime", Repository.Game.NowDateTime);
            param.Identity = "GeneralTime";
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowInfo, param));
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.UI.Views
{
    /// <summary>
    /// The welcome menu the main window shows first: start a new game, load a saved one (from the
    /// list of saved games), see the credits or leave.
    /// </summary>
    public partial class WelcomeContainer : UserControl, IContainerView
    {
        public WelcomeContainer()
        {
            InitializeComponent();
        }

        #region IView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Welcome; }
        }

        /// <summary>
        /// The welcome menu keeps no state, so the setter discards its value.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// LoadMenu comes from the saved-games list once a game has been read: the loaded game is
        /// then started as an existing one.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.LoadMenu:
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.StartGame, new StartParam() { IsNewGame = false }));
                    break;
            }
        }

        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        #region Event Handling

        // While a saved game is being read, the menu buttons do nothing.

        private void _newGame_Click(object sender, RoutedEventArgs e)
        {
            if (_loadGame.IsLoadInProcess)
                return;
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.CreateGame));
        }

        private void _credits_Click(object sender, RoutedEventArgs e)
        {
            if (_loadGame.IsLoadInProcess)
                return;
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.Credits));
        }

        private void _exit_Click(object sender, RoutedEventArgs e)
        {
            if (_loadGame.IsLoadInProcess)
                return;
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowExitConfirmation));
        }

        #endregion
    }
}

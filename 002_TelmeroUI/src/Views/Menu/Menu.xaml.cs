/*
 * Main menu view that turns button clicks into CommandDispatcher commands (Quit, NewGame,
 * LoadGame, SaveGame) and binds three check boxes to the music and overwrite-confirmation
 * settings. Its IContextView members do nothing: the identity is fixed, there is no state and no
 * offset, and Process and Initialize are empty. On load it subscribes to the dispatcher's
 * ModeChanged and copies the current settings into the check boxes. It then works out, from the
 * dispatcher's Mode, which buttons are enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telmero.UI.Views.Rimbal;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using ContentModel;
using Telmero.GameSystems;
using Telmero.UI.Views.Inventory;
using Telmero.UI.Views.Display;

namespace Telmero.UI.Views.Menu
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : UserControl, IContextView
    {
        public Menu()
        {
            InitializeComponent();
        }

        #region IViewObject Members

        public Telmero.Common.View.ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Menu; }
        }

        public Telmero.Common.View.IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
        {
        }

        public void Initialize(ICommandParam param)
        {
        }
        #endregion

        #region Event Handling

        private void _exit_Click(object sender, RoutedEventArgs e)
        {
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.Quit));
        }

        private void _begin_Click(object sender, RoutedEventArgs e)
        {
            // A new game is confirmed first through a modal DisplayWindow that holds a
            // BeginConfirmation; a null or false result leaves everything unchanged.
            DisplayWindow popup = new DisplayWindow();
            BeginConfirmation conf = new Views.Display.BeginConfirmation();
            popup.Context = conf;
            bool? OK = popup.ShowDialog();
            if (OK.HasValue && OK.Value)
            {
                // The content playlist is cleared and stopped before NewGame is sent; here
                // StopPlayList gets false, while the music toggle passes true.
                MediaSystem.ClearContentPlayList();
                MediaSystem.StopPlayList(false);
                CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.NewGame));
            }
        }

        private void _load_Click(object sender, RoutedEventArgs e)
        {
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.LoadGame));
        }

        private void _save_Click(object sender, RoutedEventArgs e)
        {
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.SaveGame));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CommandDispatcher.Instance.ModeChanged += new EventHandler(Instance_ModeChanged);
            // The check boxes get their current values here; their checked handlers then write any
            // changes back. A checked _music box means music is disabled.
            _music.IsChecked = MediaSystem.Disable;
            _overwrite.IsChecked = global::Common.SystemVariables.AppConfiguration.ConfirmOverwrite;
            _overwriteCurrent.IsChecked = global::Common.SystemVariables.AppConfiguration.ConfirmOverwriteCurrent;
            SetEnabledButtons();
        }

        private void SetEnabledButtons()
        {
            // Load, Save and Begin share one rule: enabled only when the dispatcher's mode is none
            // of MainMenu, Popup or Initializing. ModeChanged reruns this.
            _load.IsEnabled = (CommandDispatcher.Instance.Mode != CommandEnum.MainMenu
                && CommandDispatcher.Instance.Mode != CommandEnum.Popup
                && CommandDispatcher.Instance.Mode != CommandEnum.Initializing);

            _save.IsEnabled = (CommandDispatcher.Instance.Mode != CommandEnum.MainMenu
                && CommandDispatcher.Instance.Mode != CommandEnum.Popup
                && CommandDispatcher.Instance.Mode != CommandEnum.Initializing);

            _begin.IsEnabled = (CommandDispatcher.Instance.Mode != CommandEnum.MainMenu
                && CommandDispatcher.Instance.Mode != CommandEnum.Popup
                && CommandDispatcher.Instance.Mode != CommandEnum.Initializing);
        }

        private void Instance_ModeChanged(object sender, EventArgs e)
        {
            SetEnabledButtons();
        }

        private void _media_checked(object sender, RoutedEventArgs e)
        {
            // Checking the box disables music and stops the playlist; unchecking it turns music
            // back on and restarts the playlist.
            if (_music.IsChecked.Value)
            {
                MediaSystem.Disable = true;
                MediaSystem.StopPlayList(true);
            }
            else
            {
                MediaSystem.Disable = false;
                MediaSystem.StartPlaylist();
            }

        }

        private void _overwrite_checked(object sender, RoutedEventArgs e)
        {
            // Writes the check state straight into the shared application configuration; the
            // if/else amounts to assigning IsChecked.Value.
            if (_overwrite.IsChecked.Value)
            {
                global::Common.SystemVariables.AppConfiguration.ConfirmOverwrite = true;
            }
            else
            {
                global::Common.SystemVariables.AppConfiguration.ConfirmOverwrite = false;
            }
        }

        private void _overwriteCurrent_checked(object sender, RoutedEventArgs e)
        {
            if (_overwriteCurrent.IsChecked.Value)
            {
                global::Common.SystemVariables.AppConfiguration.ConfirmOverwriteCurrent = true;
            }
            else
            {
                global::Common.SystemVariables.AppConfiguration.ConfirmOverwriteCurrent = false;
            }
        }
        #endregion
    }
}

/*
 * Hosts the main window, which swaps the view shown in _mainContainer and routes UI commands.
 * After loading it shows the Welcome view and starts background work. The intro storyboard starts
 * on a 6-second timer tick or on the first key press, whichever comes first. Key presses become
 * commands sent through CommandDispatcher. Process takes commands and either replaces the
 * container's view, opens a modal popup, shows or hides the wait window, shuts down, or passes the
 * command to the container.
 */
using System;
using System.Windows;

using Telmero.Common.View;
using Telmero.Core;
using Telmero.Common.Commands;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading;
using Telmero.UI.Views.Display;
using Telmero.UI.Views.Storyline;
using Telmero.UI.Views.Common;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Telmero.Core.Interfaces;
using RepositoryCache;
using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IMainWindow
    {
        /// <summary>
        /// Starts the intro storyboard 6 seconds after load if no key was pressed first.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer _introductionTimer;
        /// <summary>
        /// Set once the intro storyboard has begun, so neither the timer nor a key press can start
        /// it twice.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Set only when the exit confirmation dialog returns true; Process checks it after every
        /// popup to decide whether to close.
        /// </summary>
        bool _quitConfirmed;
        /// <summary>
        /// Non-null exactly while a wait window is open; Process uses it to avoid opening a second
        /// one or closing one that is gone.
        /// </summary>
        Window _waitWindow;
        /// <summary>
        /// Built once in Window_Loaded and reused by UpdateDebugInfo as the start of the debug
        /// label.
        /// </summary>
        string _versionString;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            KeyDown += MainWindow_KeyDown;

            _introductionTimer = new System.Windows.Threading.DispatcherTimer();
            _introductionTimer.Interval = TimeSpan.FromSeconds(6);
            _introductionTimer.Tick += _introductionTimer_Tick;
        }

        public void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys not listed here fall through to the default case and send no command.
            switch(e.Key)
            {
                
                case Key.F12:
                    if(DebugInfo.ShowDebugInfo)
                    {
                        DebugInfo.ShowDebugInfo = false;
                    }
                    else
                    {
                        DebugInfo.ShowDebugInfo = true;
                    }
                    // The flag is flipped before the command goes out, so handlers of
                    // ToggleShowDebugInfo, including UpdateDebugInfo, read the new value.
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ToggleShowDebugInfo));
                    break;
                case Key.F11:
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ShowDebugCredits));
                    break;
                case Key.Left:
                case Key.Right:
                case Key.Add:
                case Key.Subtract:
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ChangeNodeFontFormatting, new UI.Views.Storyline.FontFormaterParam() { InputKey = e.Key}));
                    break;
                case Key.C:
                case Key.I:
                case Key.O:
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.OnKeyPressed, new ShortCutParams() { Key = e.Key}));
                    break;
                case Key.F1:
                case Key.F2:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                    // F1 to F5 each name a save slot: a plain press restores it, and with either
                    // Ctrl key held it stores instead, so Ctrl+F3 sends Store with Key F3.
                    var action = SlotParams.SlotActionEnum.Restore;
                    if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        action = SlotParams.SlotActionEnum.Store;
                    }
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.SaveSlot, new SlotParams() { SlotAction = action, Key = e.Key }));
                    break;

                default:
                    break;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Registers this window with the command dispatcher before Loaded fires.
            CommandDispatcher.Instance.SetWindow(this);
        }

        private void ShowDisplayWindow(ICommand command)
        {
            var popup = new DisplayWindow{Owner = System.Windows.Application.Current.MainWindow};
            // The popup is placed in screen coordinates at a fixed offset of 370 right and 460
            // down from the container view's top-left corner.
            var pos = ((System.Windows.Controls.UserControl)_mainContainer.ContainerView).PointToScreen(new Point(0, 0));
            popup.Left = pos.X + 370;
            popup.Top = pos.Y + 460;
            switch(command.CommandKey)
            {
                case CommandEnum.ShowCliqueNameConfirmation:
                    var cliqueParam = command.Param as CommandParam;
                    var cliqueName = new CliqueNameConfirmation { CliqueName = cliqueParam.GetValue("CliqueName") as string };
                    popup.Context = cliqueName;
                    popup.ShowDialog();
                    // The edited name is written back into the same CommandParam object, which is
                    // the only way this result leaves the method.
                    cliqueParam.SetValue("CliqueName", cliqueName.CliqueName);
                    break;
                case CommandEnum.ShowFamilarNameConfirmation:
                    var familarParam = command.Param as CommandParam;
                    var familarName = new FamilarNameConfirmation { FamilarName = familarParam.GetValue("FamilarName") as string };
                    popup.Context = familarName;
                    popup.ShowDialog();
                    familarParam.SetValue("FamilarName", familarName.FamilarName);
                    break;
                case CommandEnum.Quit:
                case CommandEnum.ShowExitConfirmation:
                    var exitConfirmation = new ExitConfirmation();
                    popup.Context = exitConfirmation;
                    bool? result = popup.ShowDialog();
                    // ShowDialog returns true only when the dialog sets a true result; cancel or a
                    // plain close leaves _quitConfirmed unchanged.
                    if (result.HasValue && result.Value)
                    {
                        _quitConfirmed = true;
                    }
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both jobs run on thread-pool threads so the UI thread is not blocked while the
            // selection tree and media playlist initialise.
            ThreadPool.QueueUserWorkItem(GetSelectionTreeProvider);
            ThreadPool.QueueUserWorkItem(StartPlaylist);

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var gameEnvironment = new GameEnvironment();
            var publish = GameCache.GetFilePublishInfo(Path.Combine(gameEnvironment.OfficialContentLocation, global::Storage.Publish.BasePublicator.InfoFileName));
            var publishVersion = publish.Version ?? new System.Version(0, 0, 0, 0);
            var content = publish.Info.Name;
            if(DebugInfo.ShowDebugInfo == false)
            {
                _version.Visibility = Visibility.Hidden;
            }
            this._versionString = string.Format("Client v{0}.{1}.{2}.{3}; Publisher v{4}.{5}.{6}.{7}; Content: {8}",
                                          version.Major, version.Minor, version.Build, version.Revision,
                                          publishVersion.Major, publishVersion.Minor, publishVersion.Build, publishVersion.Revision,
                                          content);
            _mainContainer.ContainerView = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.Welcome);
            _introductionTimer.Start();
        }

        private void _introductionTimer_Tick(object sender, EventArgs e)
        {
            LoadWelcomeContainer();
        }
        
        private void LoadWelcomeContainer()
        {
            // The timer is stopped first so a tick cannot call this again after a key press has
            // already run it.
            _introductionTimer.Stop();
            lock (this)
            {
                if (_loaded)
                {
                    return;
                }
                var sb = (System.Windows.Media.Animation.Storyboard) this.Resources["introductionStoryboard"];
                sb.Completed += sb_Completed;
                sb.Begin();
                _loaded = true;
            }
        }

        void sb_Completed(object sender, EventArgs e)
        {
            // Once the animation has finished, the intro elements are removed from the layout, so
            // they no longer take part in hit testing or rendering.
            layoutRoot.Children.Remove(introduction);
            layoutRoot.Children.Remove(introduction_background);
        }

        private void GetSelectionTreeProvider(object state)
        {
            // Reading Instance is enough to build the provider singleton on this background
            // thread; the local itself is not used.
            var provider = global::Storage.SelectionTreeProvider.Instance;
        }

        private static void StartPlaylist(object state)
        {
            GameSystems.MediaSystem.InitMediaFolder();
            GameSystems.MediaSystem.StartPlaylist();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The first key press skips the remaining intro wait.
            if(_loaded == false)
            {
               
                LoadWelcomeContainer();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only an Alt+F4 press with Alt as the sole modifier is blocked. A Close() call after
            // a confirmed quit is not blocked, because F4 is not held then.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        }

        public FrameworkElement MainContainer
        {
            get { return _mainContainer; }
        }


        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.Welcome:
                // The create-game screen's back button and the wizard's back from its first page.
                case CommandEnum.BACK:
                case CommandEnum.SelectMainMenu:
                    // ViewDispatcher caches this view, so going back shows the same Welcome
                    // instance each time.
                    _mainContainer.ContainerView = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.Welcome);
                    break;

                case CommandEnum.MusicShutdown:
                case CommandEnum.MusicResume:
                    MusicDispatcher.ProcessCommand(command);
                    break;

                case CommandEnum.Credits:
                    var credits = new CreditsWindow();
                    credits.ShowDialog();
                    // After the credits dialog closes, the window always returns to the Welcome
                    // view; debug credits below leave the current view as it is.
                    _mainContainer.ContainerView = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.Welcome);
                    break;
                case CommandEnum.ShowDebugCredits:
                    var debugCredits = new CreditsWindow();
                    debugCredits.ShowDialog();
                    break;
                case CommandEnum.CreateGame:
                    _mainContainer.ContainerView = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.CreateGame);
                    break;
                
                // The game menu's exit button.
                case CommandEnum.Quit:
                case CommandEnum.ShowExitConfirmation:
                case CommandEnum.ShowCliqueNameConfirmation:
                case CommandEnum.ShowFamilarNameConfirmation:
                    ShowDisplayWindow(command);
                    // Media shuts down before Close so playback stops before the window goes away.
                    if (_quitConfirmed)
                    {
                        global::Common.ExceptionManager.Log("MediaSystem is shutdowning....");
                        GameSystems.MediaSystem.Shutdown();
                        global::Common.ExceptionManager.Log("MediaSystem shutdowned.");
                        Close();
                    }
                    break;
                // The in-game load window, once the saved game is read.
                case CommandEnum.SetupBindings:
                case CommandEnum.StartGame:
                // The wizard's last page starts the new game under this name.
                case CommandEnum.ShowMainContent:
                    // Root is cached in ViewDispatcher, so each of these commands re-initialises
                    // the same MainContainer with the new parameter before showing it.
                    var mainContainerStory = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.Root);
                    mainContainerStory.Initialize(command.Param);
                    _mainContainer.ContainerView = mainContainerStory;
                    break;
                case CommandEnum.PlayerCreation:
                // Sent by the create-game screen once the new game is built.
                case CommandEnum.START:
                    _mainContainer.ContainerView = (IContainerView)ViewDispatcher.Instance.GetView(ViewIdentity.Creation);
                    break;
                // GameController shows and hides the wait window around the next day's work.
                case CommandEnum.ShowWaitingWindow:
                case CommandEnum.WaitWindow:
                    // Param must be a CommandParam holding a boxed bool under this key; otherwise
                    // the call or the cast throws.
                    var showWaitWindow = (bool)((command.Param as CommandParam).GetValue("ShowWaitWindow"));
                    // Repeated show or hide requests are no-ops, so at most one wait window
                    // exists.
                    if(showWaitWindow && _waitWindow == null)
                    {
                        _waitWindow = new WaitWindow { Owner = this };
                        _waitWindow.Show();
                    }
                    else if(showWaitWindow == false && _waitWindow != null)
                    {
                        _waitWindow.Close();
                        _waitWindow = null;
                    }
                    break;
                case CommandEnum.ToggleShowDebugInfo:
                    UpdateDebugInfo();
                    _mainContainer.Process(source, command);
                    break;
                default:
                    // Any command without its own case first closes an open wait window, then goes
                    // to the container.
                    if(_waitWindow != null)
                    {
                        _waitWindow.Close();
                        _waitWindow = null;
                    }
                    _mainContainer.Process(source, command);
                    break;
            }
        }

        private void UpdateDebugInfo()
        {
            if(DebugInfo.ShowDebugInfo)
            {
                string storyName = null;
                // A story name is added only when the current view is an IMainContainerView with a
                // non-null StoryView, for example "…; Content: X, Current Story: Y".
                if (_mainContainer.ContainerView is IMainContainerView)
                {
                    var container = (IMainContainerView) _mainContainer.ContainerView;
                    var story = container.StoryView;
                    if (story != null)
                    {
                        storyName = string.Format("Current Story: {0}", story.StoryName);
                    }
                }
                _version.Text = string.Format("{0}{1}", this._versionString, string.IsNullOrEmpty(storyName) ? "" : ", " + storyName);
            }
            // Visibility follows the flag whether it is on or off, while the text is rebuilt only
            // when it is on.
            _version.Visibility = DebugInfo.ShowDebugInfo ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

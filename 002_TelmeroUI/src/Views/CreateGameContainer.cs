/*
 * Runs the screen for creating a new game: it lists the available mods, lets the user reorder
 * them, and runs creation through CreateGameAdapter with a progress bar. The _isWork flag marks a
 * creation in progress. While it is set, the back button, next button and mod list are disabled
 * and both click handlers return early. When the adapter reports completion, the control
 * re-enables its controls and sends START through the command dispatcher; the back button sends
 * BACK. A fresh adapter and mod list are created each time the control loads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telmero.Core.Adapters;
using Telmero.Core.Interfaces;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Data;
using Telmero.Core;

namespace Telmero.UI.Views
{
    /// <summary>
    /// Логика взаимодействия для CreateGameContainer.xaml
    /// </summary>
    public partial class CreateGameContainer : UserControl, IContainerView
    {
        private CreateGameAdapter _gameAdapter;
        /// <summary>
        /// True from the create click until the adapter raises Completed. It stops creation from
        /// starting twice and stops navigating back mid-run.
        /// </summary>
        private bool _isWork;

        /// <summary>
        /// This is the same collection that is bound to modsList, so Move calls on it reorder the
        /// visible list directly.
        /// </summary>
        private ObservableCollection<ModDescription> _modsCollection;

        public CreateGameContainer()
        {
            InitializeComponent();
        }

        #region IView Members

        /// <summary>
        /// Reports SelectGame as this view's identity. The view keeps no state or scroll offset, so
        /// those getters return null and 0 and their setters discard the value.
        /// </summary>
        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.SelectGame; }
        }

        public IViewState ViewState
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public double VerticalOffset
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        #endregion

        #region IView Members

        public void Process(IView source, ICommand command)
        {
        }

        #endregion

        #region IView Members


        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        private void prev_Click(object sender, RoutedEventArgs e)
        {
            if (_isWork)
                return;
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.BACK));
        }

        private void createGame_Click(object sender, RoutedEventArgs e)
        {
            if (_isWork)
                return;
            
            // The flag is set before the controls are refreshed, so that
            // UpdateModListAndNextButton disables them.
            _isWork = true;
            UpdateModListAndNextButton();

            creationProgressBar.Visibility = Visibility.Visible;
            // InitCreateGame returns the progress total, which becomes the bar's Maximum.
            // ProgressChanged values are written straight to Value, so they are on that same scale
            // rather than a fixed 0–100.
            int progressValue = _gameAdapter.InitCreateGame();
            creationProgressBar.Maximum = progressValue;
            // The handlers are attached before CreateGame starts, so no progress or completion
            // event is raised without a listener.
            _gameAdapter.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(_gameAdapter_ProgressChanged);
            _gameAdapter.Completed += new EventHandler(_gameAdapter_Completed);
            _gameAdapter.CreateGame();
        }

        private void _gameAdapter_Completed(object sender, EventArgs e)
        {
            _isWork = false;
            nextButton.IsEnabled = true;
            // Fills the bar completely, whatever the last reported progress value was.
            creationProgressBar.Value = creationProgressBar.Maximum;

            UpdateModListAndNextButton();

            // START is sent only after the controls have been re-enabled.
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.START));
        }

        private void _gameAdapter_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.creationProgressBar.Value = e.ProgressPercentage;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isWork = false;
            UpdateModListAndNextButton();
            creationProgressBar.Value = 0;
            creationProgressBar.Visibility = Visibility.Collapsed;
            _gameAdapter = new CreateGameAdapter();
            _modsCollection = _gameAdapter.GetModList();
            BindMods();
        }

        private void BindMods()
        {
            modsList.ItemsSource = _modsCollection;
            // The "no mods" label is shown only when the collection is empty.
            _modsAvailableLabel.Visibility = _modsCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            //update scrollbar visibility
            if (modsList.ScrollViewer != null)
            {
                modsList.ScrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
            }
            UpdateModsListSize();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateModsListSize();
        }

        private void UpdateModsListSize()
        {
            ScrollViewer scroller = modsList.ScrollViewer;
            if (scroller == null)
                return;
            ColumnDefinition scrollVisualColumn = modsList.Template.FindName("_scrollColumn", modsList) as ColumnDefinition;
            // With nothing to scroll (ScrollableHeight 0), the scroll column collapses to 0 and
            // the list is 340 wide. Otherwise the column is 60 and the list 400, so the extra 60
            // pixels go to the scroll area.
            scrollVisualColumn.Width = scroller.ScrollableHeight == 0 ? new GridLength(0): new GridLength(60);
            modsList.Width = scroller.ScrollableHeight == 0 ? 340 : 400;
        }

        private void UpdateModListAndNextButton()
        {
            nextButton.IsEnabled = !_isWork;
            prevButton.IsEnabled = !_isWork;
            modsList.IsEnabled = !_isWork;
        }


        private void _moveUp_Click(object sender, RoutedEventArgs e)
        {
            // The mod is taken from the clicked button's DataContext, which is the list item the
            // button belongs to.
            var button = sender as FrameworkElement;
            if (button != null)
            {
                var modDescription = button.DataContext as ModDescription;
                if (modDescription != null)
                {
                    MoveUp(_modsCollection, modDescription);
                }
            }
        }

        private void MoveUp(ObservableCollection<ModDescription> mods, ModDescription modDescription)
        {
            int modIndex = mods.IndexOf(modDescription);
            // The first mod stays put. Any other mod swaps with the one before it: for example,
            // index 2 moves to 1 and the mod at 1 shifts to 2.
            if (modIndex == 0)
            {
                return;
            }
            mods.Move(modIndex, modIndex - 1);
        }

        private void _moveDown_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button != null)
            {
                var modDescription = button.DataContext as ModDescription;
                if (modDescription != null)
                {
                    MoveDown(_modsCollection, modDescription);
                }
            }
        }

        private void MoveDown(ObservableCollection<ModDescription> mods, ModDescription modDescription)
        {
            int modIndex = mods.IndexOf(modDescription);
            // The last mod stays put: with 4 mods, index 3 is not moved. Any other mod swaps with
            // the one after it, so index 1 moves to 2.
            if (modIndex == mods.Count - 1)
            {
                return;
            }
            mods.Move(modIndex, modIndex + 1);
        }
    }
}

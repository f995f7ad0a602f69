/*
 * A wizard page where the player picks backgrounds one background type at a time, backed by a
 * CreatePlayerAdapter created when the control loads. Next and Back commands move the adapter
 * between types. Stepping past either end hands control to the new-game or start screen, and a
 * successful step refreshes the wizard caption and text. Toggle buttons in the list write each
 * pick into its BackgroundDescription, and the list selection drives the description box.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Data;
using Telmero.Core.Interfaces;
using Telmero.Core.Adapters;
using ContentModel;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Wizard
{
    /// <summary>
    /// Interaction logic for PlayerStep3.xaml
    /// </summary>
    public partial class PlayerStep3 : IContainerView
    {
        /// <summary>
        /// Created in UserControl_Loaded; Process and UpdateWizard read it after that.
        /// </summary>
        CreatePlayerAdapter _adapter;
        public PlayerStep3()
        {
            InitializeComponent();
        }

        #region IContainerView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.WizardPage3; }
        }

        /// <summary>
        /// This page keeps no view state or scroll offset: the getters return fixed values and the
        /// setters discard their input.
        /// </summary>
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

            bool result = false;
            switch (command.CommandKey)
            {
                case CommandEnum.GoNext:
                case CommandEnum.WizardNext:
                    // False means there is no next background type, so the wizard leaves this page
                    // by asking for a new game.
                    result = _adapter.NextBackgroundType();
                    if(result == false)
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.NewGame));
                    break;
                case CommandEnum.GoBack:
                case CommandEnum.WizardBack:
                    // False means the first type is already showing, so the wizard goes back to
                    // the start.
                    result = _adapter.PreviousBackgroundType();
                    if(result == false)
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.GoToStart));
                    break;
                
            }

            // Commands other than the four navigation keys leave result false and change nothing.
            if (result)
                UpdateWizard();
        }

      
        public void Initialize(ICommandParam param)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _adapter = new CreatePlayerAdapter();
            this._backgroundsList.ItemsSource = _adapter.Backgrounds;
            this._selectedBackgroundsList.ItemsSource = _adapter.SelectedBackgrounds;
            UpdateWizard();
        }
        #endregion

        #region EventHandlers
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            var  s = lb.Template.FindName("PART_ContentHost", lb) as ScrollViewer;
            
            // The list is drawn narrower when its content has nothing to scroll and wider when it
            // can scroll.
            lb.Width = s.ScrollableHeight == 0 ? 141 : 196;
        }

        private void BackgroundsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_backgroundsList.SelectedIndex != -1)
            {
                
                // The selected index is used directly on the adapter's Backgrounds, which lines up
                // because that collection is the list's ItemsSource.
                this._descriptionBox.Text = _adapter.Backgrounds[this._backgroundsList.SelectedIndex].Background.Description;
            }
            else
                this._descriptionBox.Text = "";
        }
        private void ToggleButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var sourceButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            var context = sourceButton.DataContext as BackgroundDescription;
            if (context != null)
            {
                // The value is written to the model and read back, so the button shows whatever
                // WasSelected holds afterwards. Selecting the item then updates the description
                // box through BackgroundsList_SelectionChanged.
                context.WasSelected = sourceButton.IsChecked.Value;
                sourceButton.IsChecked = context.WasSelected;
                _backgroundsList.SelectedValue = context;
                
            }
        }
        #endregion

        private void UpdateWizard()
        {
            var param = new WizardParams();
            // Both wizard directions stay enabled because Process itself handles leaving the page
            // at either end.
            param.CanBack = true;
            param.CanNext = true;
            string c, t;
            GetWizardTexts(_adapter.CurrentType, out c, out t);
            param.Caption = c;
            this.textBlock8.Text = t;

            // Each new background type scrolls the list back to the top.
            var s = _backgroundsList.Template.FindName("PART_ContentHost", _backgroundsList) as ScrollViewer;
            if (s != null)
            {
                s.ScrollToVerticalOffset(0);
            }
            CommandDispatcher.Instance.SendCommand(this,
                                                   new Command
                                                   {
                                                       CommandKey = CommandEnum.UpdateWizardParameters,
                                                       Param = param
                                                   });
        }

        private void GetWizardTexts(BackgroundType backgrndType, out string caption, out string shortText)
        {
            if (backgrndType == null)
            {
                caption = "";
                shortText = "";
                return;
            }

            try
            {
                // Resources are keyed by the type's Name and by Name plus "Short". FindResource
                // throws when a key is missing, so a single missing key empties both texts.
                caption = this.FindResource(backgrndType.Name) as string;
                shortText = this.FindResource(backgrndType.Name + "Short") as string;
            }
            catch
            {
                caption = "";
                shortText = "";
            }
        }    
    }
}

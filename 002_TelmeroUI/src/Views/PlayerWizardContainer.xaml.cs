/*
 * Hosts a five-page character-creation wizard in one content panel and drives its Back and Next
 * buttons. The ShowWizard commands passed to Process choose which page view is loaded into the
 * panel. The pages report back through update commands that switch the buttons on or off and
 * replace the two-part caption. The button handlers decide the next or previous page from the page
 * last loaded, and skip page 3 when the adapter has no backgrounds. The Next button's images also
 * show the adapter's remaining common points, refreshed whenever that count changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Telmero.Core;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.Common.Commands;
using ICommand = Telmero.Common.Commands.ICommand;
using Telmero.UI.Views.Wizard;
using Telmero.Storage;
using Telmero.GameSystems;
using Telmero.Core.Adapters;

namespace Telmero.UI.Views
{
    public partial class PlayerWizardContainer : UserControl, IContainerView
    {
        /// <summary>
        /// Page identity last loaded by SetContentView; the Back and Next handlers branch on it. It
        /// stays Invalid until a page is loaded, so a click before then takes each handler's
        /// default branch.
        /// </summary>
        private ViewIdentity _selectedView = ViewIdentity.Invalid;

        /// <summary>
        /// Source of the common-points count shown on the Next button and of the background list
        /// that decides whether page 3 is skipped.
        /// </summary>
        private CreatePlayerAdapter _adapter = new CreatePlayerAdapter();

        public PlayerWizardContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the Next button so code outside this control can reach it.
        /// </summary>
        public Button NextButton
        {
            get { return nextButton; }
        }

        #region IContainerView

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.CombatContainer; }
        }

        /// <summary>
        /// No view state is kept: the getter returns null and any assigned value is dropped.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set {   }
        }

        public double VerticalOffset
        {
            get { return 0.0d;}
            set {  }
        }

        /// <summary>
        /// Only the page-switch commands and the pages' state reports are handled here. Any other
        /// command is ignored.
        /// </summary>
        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.ShowWizard1:
                case CommandEnum.ShowWizard2:
                case CommandEnum.ShowWizard3:
                case CommandEnum.ShowWizard4:
                case CommandEnum.ShowWizard5:
                    // ViewHelper maps the ShowWizardN key to the matching page identity, and that
                    // page then replaces whatever the host was showing.
                    SetContentView(ViewHelper.GetViewIdentity(command.CommandKey));
                    break;
                // The pages report their state under these names as well.
                case CommandEnum.UpdateCommand:
                case CommandEnum.UpdateView:
                case CommandEnum.UpdateWizardParameters:
                case CommandEnum.WizardSetParams:
                    OnUpdateCommand(command);
                    break;
                // Page 3 leaves past its last background type to page 4, and before its first
                // back to page 2.
                case CommandEnum.NewGame:
                    SetContentView(ViewIdentity.Wizard4);
                    break;
                case CommandEnum.GoToStart:
                    SetContentView(ViewIdentity.Wizard2);
                    break;
            }
        }

        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Parameters that are not WizardParams are ignored. A null CanBack or CanNext leaves that
        /// button as it was, so a page can change one button without touching the other.
        /// </summary>
        private void OnUpdateCommand(ICommand command)
        {
            if (command.Param is WizardParams)
            {
                WizardParams wParam = (WizardParams)command.Param;

                if (wParam.CanBack.HasValue)
                    prevButton.IsEnabled = wParam.CanBack.Value;

                if (wParam.CanNext.HasValue)
                    nextButton.IsEnabled = wParam.CanNext.Value;

                UpdateCaption(wParam.Caption);
            }
        }

        /// <summary>
        /// Splits the caption into a first letter and the remainder. For "Hello", "H" goes into the
        /// firstSymbol paragraph and "ello" is appended to baseText. Before that, every inline of
        /// baseText from index 2 onward is removed, so the first two inlines stay and only text
        /// added by an earlier call is replaced. A null caption leaves both paragraphs unchanged.
        /// </summary>
        private void UpdateCaption(string caption)
        {
            if (caption == null)
                return;
            FlowDocument flow = _captionViewer.Document;
            
            // fill in the fist letter
            Paragraph fl = flow.FindName("firstSymbol") as Paragraph;
            // The first-letter paragraph is emptied before anything is added, so an empty caption
            // leaves it blank and only clears the old text.
            fl.Inlines.Clear();

            if (caption.Length > 0)
            {
                fl.Inlines.Add(caption[0].ToString());
            }

            // fill in the base text
            Paragraph base_ = flow.FindName("baseText") as Paragraph;

            // remove the old text
            for (int i = base_.Inlines.Count - 1; i > 1; i--)
                ((System.Collections.IList)base_.Inlines).RemoveAt(i);

            // add the new text
            if (caption.Length > 1)
                base_.Inlines.Add(caption.Substring(1, caption.Length - 1));
        }

        /// <summary>
        /// The host panel is cleared first. For Invalid, or when the dispatcher returns nothing
        /// usable, the panel stays empty and _selectedView keeps the previous page.
        /// </summary>
        private void SetContentView(Telmero.Common.View.ViewIdentity viewIdentity)
        {
            _wizardContent.Children.Clear();

            if (viewIdentity == ViewIdentity.Invalid)
                return;

            // A view that is not a UIElement cannot be placed in the panel, so it is treated the
            // same as a missing view.
            UIElement content = AmEnvironment.ViewDispatcher.GetView(viewIdentity) as UIElement;
            if (content != null)
            {
                _selectedView = viewIdentity;
                _wizardContent.Children.Add(content);
            }
        }
 
        /// <summary>
        /// Opens on page 1, subscribes to point changes, and draws the initial point count on the
        /// Next button.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetContentView(ViewHelper.GetViewIdentity(CommandEnum.ShowWizard1));

            _adapter.CommonPointsChanged += new EventHandler(_adapter_CommonPointsChanged);
            int points = _adapter.CommonPointsRemaining;
            // The count is capped at 10 before it picks an image, so 14 remaining points show the
            // "10" image and 7 show the "7" image.
            UpdateRemainPoints((points > 10)? 10: points );
        }

        /// <summary>
        /// Redraws the Next button with the new count, using the same cap of 10 as on load.
        /// </summary>
        void _adapter_CommonPointsChanged(object sender, EventArgs e)
        {
            int points = _adapter.CommonPointsRemaining;
            UpdateRemainPoints((points > 10) ? 10 : points);
        }

        /// <summary>
        /// Builds the button's images from the point count, so a matching image resource must exist
        /// for every value passed in. With points = 3, the hover image is
        /// UI-Creation-Button-points-3_Over.png. The pressed image reuses the default picture.
        /// </summary>
        private void UpdateRemainPoints(int points)
        {
            nextButton.DefaultImageSource = new BitmapImage( 
                new Uri(string.Format("/Telmero.UI;component/Images/UI-Creation/UI-Creation-Button-points-{0}.png", points),
                UriKind.Relative ) );

            nextButton.HoverImageSource = new BitmapImage(
                new Uri(string.Format("/Telmero.UI;component/Images/UI-Creation/UI-Creation-Button-points-{0}_Over.png", points),
                UriKind.Relative));

            nextButton.PressedImageSource = new BitmapImage(
                    new Uri(string.Format("/Telmero.UI;component/Images/UI-Creation/UI-Creation-Button-points-{0}.png", points),
                    UriKind.Relative));

            // The disabled image is loaded from an absolute pack URI inside BeginInit/EndInit and
            // then passed to ImageConvertor.ConvertToGrayScale, so the disabled button shows a
            // grey copy of the same picture.
            BitmapImage defBtn = new BitmapImage();
            defBtn.BeginInit();
            defBtn.UriSource = new Uri(string.Format("pack://application:,,,/Telmero.UI;component/Images/UI-Creation/UI-Creation-Button-points-{0}.png", points),
                        UriKind.RelativeOrAbsolute);
            defBtn.EndInit();

            nextButton.DisabledImageSource = ImageConvertor.ConvertToGrayScale(defBtn);
        }

        /// <summary>
        /// Steps back one page from the page currently shown. From page 1, or before any page is
        /// loaded, it clears and stops the media playlist and returns to the main menu.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            switch (_selectedView)
            {
                case ViewIdentity.Wizard2 :
                    // show page 1
                    CommandDispatcher.Instance.SendCommand(this,new Command(CommandEnum.ShowWizard1));
                    break;
                case ViewIdentity.Wizard3 :
                    // Page 3 receives WizardBack itself, so it steps back through its own entries
                    // and decides when to leave.
                    _wizardContent.Process(this, new Command(CommandEnum.WizardBack));
                    break;
                case ViewIdentity.Wizard4 :
                    // Page 3 is only used when there are backgrounds. With none, going back from
                    // page 4 goes straight to page 1.
                    if (_adapter.Backgrounds.Count == 0)
                    {
                        // show page 1
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard1));
                    }
                    else
                    {
                        // show page 3
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard3));
                    }
                    break;
                case ViewIdentity.Wizard5 :
                    // show page 4
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard4));
                    break;
                default :
                    GameSystems.MediaSystem.ClearContentPlayList();
                    MediaSystem.StopPlayList(false);
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.SelectMainMenu));
                    break;
            }
        }
        /// <summary>
        /// Steps forward one page from the page currently shown. Some pages first receive the
        /// command directly and then the dispatcher switches pages.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            switch (_selectedView)
            {
                case ViewIdentity.Wizard1:
                    // show page 2
                    _wizardContent.Process(this, new Command(CommandEnum.ShowWizard2));
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard2));
                    break;
                case ViewIdentity.Wizard2 :
                    // With no backgrounds, page 3 is skipped and Next moves from page 2 to page 4.
                    if (_adapter.Backgrounds.Count == 0)
                    {
                        // show page 4
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard4));
                    }
                    else
                    {
                        // show page 3
                        CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard3));
                    }
                    break;
                case ViewIdentity.Wizard3 :
                    // Page 3 handles WizardNext itself and decides when to move on.
                    _wizardContent.Process(this, new Command(CommandEnum.WizardNext));
                    break;
                case ViewIdentity.Wizard4 :
                    // show page 5
                    _wizardContent.Process(this, new Command(CommandEnum.ShowWizard5));
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowWizard5));
                    break;
                // The last page starts the game through the character creation system before the
                // dispatcher is told to show the main content, flagged as a new game.
                case ViewIdentity.Wizard5 :
                    _wizardContent.Process(this, new Command(CommandEnum.ShowMainContent));
                    Repository.Game.CharacterCreationSystem.StartGame();
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowMainContent, new StartParam() { IsNewGame = true }));
                    break;
                // With no page loaded, Next goes straight to the main content without starting a
                // game.
                default :
                    CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowMainContent));
                    break;
            }
        }

        #endregion
    }
}

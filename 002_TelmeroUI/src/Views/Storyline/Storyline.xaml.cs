/*
 * Shows the current story step as a paged flow document, with a list of exits to choose from.
 * Initialize stores the shared CommandParam, the story and the result. Update runs from Process or
 * a font change; it closes any embedded panel, refills the exits, rebuilds the document, picks the
 * top image and refreshes the page label. Picking an exit may offer a sacrifice. Validating, or
 * finishing a sacrifice, writes the chosen exit and sacrificed character back into the
 * CommandParam and clears the dispatcher's IsSynchro flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.Common.Commands;
using Telmero.UI.Utilities;
using Telmero.Story;
using Telmero.Storage;
using Telmero.Objects;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Telmero.UI.Views.Storyline
{
    /// <summary>
    /// Interaction logic for Storyline.xaml
    /// </summary>
    public partial class Storyline : UserControl, IStoryView, IFontFormatter
    {
        #region Fields

        /// <summary>
        /// Holds the two observers created in the constructor; both report to
        /// OnMasterPageNumber_Changed.
        /// </summary>
        private List<PropertyChangeObserver> obsrvers = new List<PropertyChangeObserver>(2);
        /// <summary>
        /// Shared parameter bag: StoryExits and StorySacrifice are read from it, and
        /// StorySelectedExit and StorySacrifice are written to it when the story continues.
        /// </summary>
        private CommandParam _param;
        private ContentModel.Story _story;
        private StoryResult _result;
        private RadioListBoxItemManager itemsManager;

        private StoryLineSacrifyControl sacrifyControl; // create once
        /// <summary>
        /// Link text blocks of the current document, replaced on every Update;
        /// GenerateContextDocument reads them to list the links.
        /// </summary>
        private List<TextBlock> linkTextBlocks;

        #endregion

        public Storyline()
        {
            InitializeComponent();

            // Both page buttons share one handler, which tells them apart by sender.
            this.nextButton.Click += new RoutedEventHandler(ViewerButton_Click);
            this.prevButton.Click += new RoutedEventHandler(ViewerButton_Click);

            // These bindings tie button enablement to the viewer's CanGoToNextPage and
            // CanGoToPreviousPage, so no code toggles it.
            Binding next_bind = new Binding();
            next_bind.Source = this.documentViewer;
            next_bind.Path = new PropertyPath(FlowDocumentPageViewer.CanGoToNextPageProperty.Name);
            this.nextButton.SetBinding(RepeatButton.IsEnabledProperty, next_bind);

            Binding prev_bind = new Binding();
            prev_bind.Source = this.documentViewer;
            prev_bind.Path = new PropertyPath(FlowDocumentPageViewer.CanGoToPreviousPageProperty.Name);
            this.prevButton.SetBinding(RepeatButton.IsEnabledProperty, prev_bind);

            // Changes to the page number and to the page count both refresh the "n of m" label.
            PropertyChangeObserver pn_obsrv = new PropertyChangeObserver(this.documentViewer,
                FlowDocumentPageViewer.MasterPageNumberProperty.Name);
            pn_obsrv.ValueChanged += new EventHandler(OnMasterPageNumber_Changed);
            this.obsrvers.Add(pn_obsrv);

            PropertyChangeObserver pc_obsrv = new PropertyChangeObserver(this.documentViewer,
                FlowDocumentPageViewer.PageCountProperty.Name);
            pc_obsrv.ValueChanged += new EventHandler(OnMasterPageNumber_Changed);
            this.obsrvers.Add(pc_obsrv);

            this.itemsManager = new RadioListBoxItemManager(exitsList);
            // Exits are listed by game display name; each item's data object is treated as a
            // Story.
            this.itemsManager.GetDisplayNameMethod = delegate(object dataObject)
            {
                return (dataObject as ContentModel.Story).GameDisplayName;
            };
            this.itemsManager.CheckedItemChanged += new EventHandler(itemsManager_CheckedItemChanged);
        }

        #region IView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Story; }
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
            get { return 0; }
            set { }
        }

        public void Initialize(ICommandParam param)
        {
            // Must run before any Update, which reads _param and _story without null checks.
            _param = param as CommandParam;
            _story = _param.GetValue("Story") as ContentModel.Story;
            _result = (StoryResult)_param.GetValue("StoryResult");
        }

        /// <summary>
        /// StoryStep, EmphasizeUpdate and StartComplication all rebuild the whole view; LoadStory only hides
        /// the story name.
        /// </summary>
        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                // A context-menu request publishes the current document's links and does not
                // rebuild the view.
                case CommandEnum.DisplayContextMenu:
                    this.OnContextCommand();
                    break;
                case CommandEnum.StoryStep:
                case CommandEnum.EmphasizeUpdate:
                    this.Update();
                    break;
                case CommandEnum.StartComplication:
                    this.Update();
                    break;
                case CommandEnum.LoadStory:
                    this.storyNameTextBlock.Visibility = Visibility.Hidden;
                    break;
            }
        }

        #endregion

        #region Properties

        private ContentModel.Story SelectedNextStory
        {
            get
            {
                // Null when nothing is checked or when the checked item's data is not a Story.
                RadioListBoxItem item = this.itemsManager.CheckedItem;
                return item != null ? item.DataObject as ContentModel.Story : null;
            }
        }
        #endregion

        #region Helpers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the player's college blazon; an exception while reading or converting it is
            // swallowed, and the image is left as it was.
            try
            {
                ContentModel.Visualization vis = Repository.Game.SystemObjects.Player.
                    College.BlazonCentralPanel;
                if (vis != null)
                {
                    this._blasonImage.Source = ImageConvertor.ImageFromBuffer(vis.Content1024768);
                }
            }
            catch { }
        }

        private void Update()
        {
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            // ClearEmbed with a null element is the same command OnExitFromSacrifyClick sends, so
            // every rebuild also closes an open sacrifice panel.
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ClearEmbed, new Views.Common.EmbedParam(null)));

            // Refilling the exits first also clears the previous exit selection.
            this.FillExitsList();

            Style fd_style = (Style)this.FindResource("FlowDocumentStyle");
            byte[] bytes_blason;
            // The extractor builds the document and wires each link to OnLinkMouseDown. It also
            // returns the link text blocks and an image buffer, which is used unless the story's
            // location has its own picture.
            FlowDocument doc = FlowDocExtractor.ExtractDocument(fd_style, _story, _result,
                _param.GetValue("StorySacrifice") as ContentModel.PersistEntity, OnLinkMouseDown, out linkTextBlocks, out bytes_blason);
            // The font size is set on the document as a whole, so a font change reaches every
            // block that does not set its own size.
            doc.FontSize = size;

            // The location's picture is used instead of the extractor's buffer only when the
            // location, its visualization and its Content1024768 are all non-null.
            if (_story.Location != null && _story.Location.Visualization != null &&
                _story.Location.Visualization.Content1024768 != null)
            {
                bytes_blason = _story.Location.Visualization.Content1024768;
            }
            this.topImage.Source = ImageConvertor.ImageFromBuffer(bytes_blason);

            this.documentViewer.Document = doc;
            // The name block stays hidden after a rebuild, but its tooltip still gets the
            // complication name or the display name.
            this.storyNameTextBlock.Visibility = Visibility.Hidden;
            this.storyNameTextBlock.ToolTip = _story is ContentModel.Complication ? (_story as ContentModel.Complication).Name :
                _story.GameDisplayName;

            this.UpdatePageInfo();
        }

        public string StoryName
        {
            get
            {
                // The type tests run in this order and the first match decides. Complications use
                // their Name; exits and investigations use their adventure's display name;
                // adventures use their Name; any other story uses its display name.
                string name = string.Empty;
                if (_story is ContentModel.Complication)
                {
                    name = (_story as ContentModel.Complication).Name;
                }
                else if (_story is ContentModel.Exit)
                {
                    name = (_story as ContentModel.Exit).Adventure.GameDisplayName;
                }
                else if (_story is ContentModel.Investigation)
                {
                    name = (_story as ContentModel.Investigation).Adventure.GameDisplayName;
                }
                else if (_story is ContentModel.Adventure)
                {
                    name = (_story as ContentModel.Adventure).Name;
                }
                else
                {
                    name = (_story as ContentModel.Story).GameDisplayName;
                }
                return name;
            }
        }

        #region UI Events

        void ViewerButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.nextButton)
            {
                this.documentViewer.NextPage();
            }
            else if (sender == this.prevButton)
            {
                this.documentViewer.PreviousPage();
            }
        }

        void OnMasterPageNumber_Changed(object sender, EventArgs e)
        {
            this.UpdatePageInfo();
        }

        void OnLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click on a link is marked handled and sends no link command.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            if (sender is TextBlock)
            {
                // The TextBlock's Tag carries the link target, which the command helper turns into
                // a link command.
                CommandHelper.SendLinkCommand(this, (sender as TextBlock).Tag);
            }
        }

        private void UpdatePageInfo()
        {
            TextBlock pageInfo = this.FindName("pageInfoTextBlock") as TextBlock;

            int master_page = this.documentViewer.MasterPageNumber;
            // A master page number of 0 hides the label. Otherwise, page 3 of 7 shows as "3"
            // followed by " of 7".
            if (master_page == 0)
            {
                pageInfo.Visibility = Visibility.Hidden;
                return;
            }
            pageInfo.Visibility = Visibility.Visible;

            Run textRun1 = pageInfo.FindName("pageText1") as Run;
            textRun1.Text = master_page.ToString();

            Run textRun2 = pageInfo.FindName("pageText2") as Run;
            textRun2.Text = " of " + this.documentViewer.PageCount.ToString();
        }

        private void OnContextCommand()
        {
            // The context document may be null when the current page has no links.
            Views.EntityInformation.EntityInfoParam param = new Views.EntityInformation.EntityInfoParam();
            param.Document = this.GenerateContextDocument();
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.DisplayMagistralInfo, param));
        }

        private FlowDocument GenerateContextDocument()
        {
            FlowDocumentHelper helper = new FlowDocumentHelper(this);
            // One link entry per link text block, in the order the extractor returned them.
            foreach (TextBlock link in this.linkTextBlocks)
            {
                helper.AddLink(link.Text, link.Tag);
            }

            // An empty document is returned as null rather than as a blank page.
            return helper.Document.Blocks.Count > 0 ? helper.Document : null;

        }

        private void FillExitsList()
        {
            this.itemsManager.CheckedItem = null;
            // A missing or wrongly typed StoryExits value becomes an empty list, which hides and
            // disables the exits grid.
            List<ContentModel.IStoryExit> exits = _param.GetValue("StoryExits") as List<ContentModel.IStoryExit> ??
                new List<ContentModel.IStoryExit>();
            exitsList.ItemsSource = this.itemsManager.GetItemsCollection(exits, 0);
            this.exitsGrid.Visibility = exits.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            this.exitsGrid.IsEnabled = exits.Count > 0;
        }

        void itemsManager_CheckedItemChanged(object sender, EventArgs e)
        {
            // A sacrifice is offered only when the story system allows one for the selected exit
            // and a clique member other than the player has not been sacrificed yet.
            bool has_sacrifice = Repository.Game.StorySystem.CanSacrifyForExit(this._story, this.SelectedNextStory) &&
                 this.HaveMembersToSacrifice(Repository.Game.SystemObjects.Player.Clique);

            // The button is re-enabled on every selection change, even when it is then hidden.
            this.sacrifyButton.IsEnabled = true;
            if (has_sacrifice)
            {
                this.sacrifyButton.Visibility = Visibility.Visible;
                this.sacrifyTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                this.sacrifyButton.Visibility = Visibility.Hidden;
                this.sacrifyTextBlock.Visibility = Visibility.Hidden;
            }
        }

        private bool HaveMembersToSacrifice(ContentModel.Clique clique)
        {
            // Stops at the first member who is neither the player nor already in the sacrificed
            // list.
            foreach (ContentModel.Character character in clique.Characters)
            {
                if (character != Repository.Game.SystemObjects.Player &&
                    !clique.SacrificedCharacters.Contains(character))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnSacrifyClick(object sender, RoutedEventArgs e)
        {
            // The callbacks are wired only when the control is first built; later clicks just load
            // the selected exit into the same control.
            if (this.sacrifyControl == null)
            {
                this.sacrifyControl = new StoryLineSacrifyControl();
                this.sacrifyControl.OnSucirfyMethod = this.ContinueStory;
                this.sacrifyControl.OnExitMethod = this.OnExitFromSacrifyClick;
            }
            this.sacrifyControl.LoadStory(this.SelectedNextStory);
            // Sends the control as the element to embed, using the same command that Update and
            // OnExitFromSacrifyClick send with null.
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ClearEmbed,
                new Views.Common.EmbedParam(this.sacrifyControl)));
        }

        private void OnExitFromSacrifyClick(object sender, EventArgs e)
        {
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ClearEmbed,
                new Views.Common.EmbedParam(null)));
        }

        private void OnValidate_Click(object sender, RoutedEventArgs e)
        {
            // Continuing without a sacrifice stores null under StorySacrifice.
            ContinueStory(null);
        }

        private void ContinueStory(ContentModel.Character sacrifiedCharacter)
        {
            // Both values are written into the shared parameter before the dispatcher's IsSynchro
            // flag is cleared.
            this._param.SetValue("StorySelectedExit", this.SelectedNextStory);
            this._param.SetValue("StorySacrifice", sacrifiedCharacter);
            CommandDispatcher.Instance.IsSynchro = false;
        }

        #endregion

        #region on exits list

        private void exitsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Checks the radio item under the mouse in the preview phase, so pressing anywhere on
            // a row selects it. Rows without a generated container are skipped, and only the first
            // match is checked.
            for (int i = 0; i < exitsList.Items.Count; i++)
            {
                ListBoxItem item = exitsList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (item != null && MouseUtilities.IsMouseOver(item))
                {
                    RadioListBoxItem rlItem = (exitsList.Items[i] as RadioListBoxItem);
                    rlItem.IsChecked = true;
                    break;
                }
            }
        }

        #endregion

        #endregion

        #region IFontFormatter Members

        public void ChangeFontSize(int size)
        {
            // Rebuilds the whole story view at the new size, exits included, which also clears the
            // current exit selection.
            this.Update(size);
        }

        #endregion
    }
}

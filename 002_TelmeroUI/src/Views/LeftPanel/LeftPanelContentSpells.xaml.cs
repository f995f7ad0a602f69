/*
 * Lists the player's spells and phemes, each sorted by display name, in a flow document shown by
 * _viewer. Update rebuilds the list only when the game's current time differs from the time last
 * shown. Clicking a name sends a MainLeftViewInformation command carrying that entity. Up and Down
 * buttons scroll the viewer's PART_ContentHost. They are shown only when the content overflows,
 * and enabled according to the scroll offset. The scroll host is looked up once the viewer has
 * loaded, and its ScrollChanged event keeps the buttons current.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.DateAndTime;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.UI.Views.Information;
using ContentModel;

namespace Telmero.UI.Views.LeftPanel
{
    /// <summary>
    /// Interaction logic for LeftPanelContentSpells.xaml
    /// </summary>
    public partial class LeftPanelContentSpells : System.Windows.Controls.UserControl, IContextView
    {
        /// <summary>
        /// Found by InitViewer and read through Viewer. It stays null until _viewer has loaded.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private GeneralTime _shownTime;
        /// <summary>
        /// Starts false, so the first Update builds even when the current time equals the default
        /// of _shownTime.
        /// </summary>
        private bool _isUpdated;

        public LeftPanelContentSpells()
        {
            InitializeComponent();
        }

        #region IUIView Members

        public Telmero.Common.View.ViewIdentity ViewIdentity
        {
            get { return Telmero.Common.View.ViewIdentity.LeftPanelContentSpell; }
        }

        /// <summary>
        /// The view keeps no state; writes are dropped.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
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
        private ScrollViewer Viewer
        {
            get
            {
                return _scrollViewer;
            }
        }

        #region IInteractionView Members

        /// <summary>
        /// Nothing is built here. Content appears only when Update runs.
        /// </summary>
        public void Initialize(Telmero.Common.Commands.ICommandParam param)
        {

        }

        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.MainUpdateView:
                    Update();
                    break;
            }
        }

        #endregion
        private int CompareEntities(PersistEntity x, PersistEntity y)
        {
            // Culture-sensitive string comparison of the display names.
            return string.Compare(x.GameDisplayName, y.GameDisplayName);
        }
        public void Update()
        {
            GeneralTime currentTime;

            currentTime = Storage.Repository.Game.DateAndTimeSystem.CurrentDateTime;
            // The same game time after one completed build skips the rebuild. Any other time
            // rebuilds both lists.
            if (currentTime == _shownTime && _isUpdated)
            {
                return;
            }
            _shownTime = currentTime;
            _isUpdated = true;

            var doc = new FlowDocument
            {
                PagePadding = new Thickness(10, 0, 10, 0)
            };

            ContentModel.Player player = Repository.Game.SystemObjects.Player;

            {
                List<PersistEntity> entities;

                entities = Repository.Game.CharacterSystem.GetValues(player, StatisticKey.Spells);
                // Sorts the list returned by GetValues in place.
                entities.Sort(new System.Comparison<PersistEntity>(CompareEntities));

                CreateList(doc, "SPELLS", entities);
            }
            {
                List<PersistEntity> entities;

                entities = Repository.Game.CharacterSystem.GetValues(player, StatisticKey.Phemes);
                entities.Sort(new System.Comparison<PersistEntity>(CompareEntities));

                CreateList(doc, "PHEMES", entities);
            }

            // Replaces the previous document, dropping its blocks and their click handlers.
            _viewer.Document = doc;
        }
        /// <summary>
        /// Adds a right-aligned header paragraph, then one paragraph holding a clickable TextBlock
        /// per entity, separated by line breaks. Each block's Tag carries its entity for
        /// block_MouseDown.
        /// </summary>
        private void CreateList(FlowDocument document, string headerText, List<PersistEntity> entities)
        {
            //
            //- Header.

            {
                Paragraph header = new Paragraph();
                TextBlock hb = new TextBlock();

                header.TextAlignment = TextAlignment.Right;
                {
                    // FindResource throws if the style key cannot be found.
                    hb.Style = (Style)this.FindResource("LeftControlHeaderStyle");
                    hb.Text = headerText;
                    header.Inlines.Add(hb);
                }
                document.Blocks.Add(header);
            }
            //
            //- Spell name list.
            {
                Paragraph commands = new Paragraph();

                foreach (var entity in entities)
                {
                    TextBlock block = new TextBlock();
                    block.Text = entity.GameDisplayName;
                    block.Style = (Style)this.FindResource("LeftControlLabelOuterStyle");
                    block.Tag = entity;
                    block.MouseDown += new MouseButtonEventHandler(block_MouseDown);
                    commands.Inlines.Add(block);
                    commands.Inlines.Add(new LineBreak());

                }
                document.Blocks.Add(commands);
            }

        }

        void block_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press while the right button is down is swallowed. Other presses open the
            // entity's information.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            else
            {
                PersistEntity actor = (sender as TextBlock).Tag as PersistEntity;

                Telmero.Common.Commands.CommandDispatcher.Instance.SendCommand(this, new Telmero.Common.Commands.Command { CommandKey = CommandEnum.MainLeftViewInformation, Param = new Telmero.UI.Views.Information.InformationParam { Entity = actor } });
            }
        }
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // The scroll host is looked up again on each click rather than using the cached
            // Viewer.
            ScrollViewer scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.LineUp();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.LineDown();
            }
        }


        private void _viewer_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitViewer();
        }
        private void InitViewer()
        {
            // Subscribes only once, however often the viewer loads.
            if (_scrollViewer == null)
            {
                _scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as System.Windows.Controls.ScrollViewer;
                if (_scrollViewer != null)
                {
                    _scrollViewer.ScrollChanged += _scrollViewer_ScrollChanged;
                }
            }

            UpdateButtons();
        }
        /// <summary>
        /// Scrolling toggles the buttons' enabled state. A change of extent or viewport height
        /// re-evaluates their visibility in UpdateButtons.
        /// </summary>
        private void _scrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Extent or viewport changes can alter whether the buttons show at all. Plain
            // scrolling changes only which of them is enabled.
            if (e.ExtentHeightChange != 0.0 || e.ViewportHeightChange != 0.0)
            {
                this.UpdateButtons();
            }
            else
            {
                this.UpdateEnabled();
            }
        }
        private void UpdateButtons()
        {

            // The buttons appear only when the content is taller than the viewport.
            if (Viewer != null && Viewer.ExtentHeight > Viewer.ViewportHeight)
            {
                Up.Visibility = Visibility.Visible;
                Down.Visibility = Visibility.Visible;
                this.UpdateEnabled();
            }
            else
            {
                Up.Visibility = Visibility.Hidden;
                Down.Visibility = Visibility.Hidden;
            }

        }
        private void UpdateEnabled()
        {
            if (Up != null)
            {
                // Up is enabled once the view has scrolled down from the top.
                Up.IsEnabled = Viewer != null && Viewer.VerticalOffset > 0.0;
            }

            if (Down != null)
            {
                // Down is enabled until the offset reaches ScrollableHeight, the bottom.
                Down.IsEnabled = Viewer != null && Viewer.VerticalOffset < Viewer.ScrollableHeight;
            }
        }

    }
}

/*
 * Builds a scrollable left-panel list of the player's possessions and recipes as a FlowDocument.
 * An UpdateView command calls Update, which reads the inventory, the wardrobe and the
 * full-information-level recipes from Repository.Game and sorts them by display name. It rebuilds
 * the document only when the game time has moved since the last render. Each entry is a TextBlock
 * tagged with its item, and clicking an entry sends a ShowInformationForItem command. The Up and
 * Down buttons scroll the viewer's content host, and ScrollChanged events on that host keep the
 * buttons' visibility and enablement current once the viewer has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Storage;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Inventory;
using Telmero.UI.Views.Common;
using Telmero.Statistic;
using Telmero.Core.Interfaces;
using Telmero.UI.Views.Information;

namespace Telmero.UI.Views.LeftPanel
{
    /// <summary>
    /// Interaction logic for LeftPanelContentItem.xaml
    /// This panel contains two groups:
    /// - Possessions (inventory and wardrobe items)
    /// - Recipes
    /// </summary>
    public partial class LeftPanelContentItem : UserControl, IContextView
    {
        /// <summary>
        /// Cached content host of _viewer, found once in InitViewer. It stays null until the viewer
        /// has loaded its template.
        /// </summary>
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// Game time of the last render. Update uses it together with _isUpdated to skip rebuilding
        /// when time has not advanced.
        /// </summary>
        private GeneralTime _shownTime;
        private bool _isUpdated;

        public LeftPanelContentItem()
        {
            InitializeComponent();
        }

        #region IContextView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.None; }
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

        /// <summary>
        /// Nothing is built here; the lists appear only after the first UpdateView command.
        /// </summary>
        public void Initialize(ICommandParam param)
        {
        }
        #endregion

        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.UpdateView:
                    Update();
                    break;
            }
        }

        private ScrollViewer Viewer
        {
            get { return _scrollViewer; }
        }

        /// <summary>
        /// Compares display names with culture-sensitive string.Compare, which gives alphabetical
        /// order and sorts a null name before any non-null one.
        /// </summary>
        private int CompareItems(ItemInstance x, ItemInstance y)
        {
            return string.Compare(x.GameDisplayName, y.GameDisplayName);
        }

        public void Update()
        {
            // The first call always renders because _isUpdated starts false. Later calls rebuild
            // only when the current time differs from _shownTime.
            GeneralTime currentTime = Repository.Game.DateAndTimeSystem.CurrentDateTime;

            // Don't re-render if already up to date.
            if (_shownTime == currentTime && _isUpdated)
                return;
                
            _shownTime = currentTime;
            _isUpdated = true;

            FlowDocument Document = new FlowDocument() { PagePadding = new Thickness(10, 0, 10, 0) };

            Player player = Repository.Game.SystemObjects.Player;
            
            // Get list of recipes
            List<ItemInstance> recipes = Repository.Game.InformationSystem.GetFullInformationLevelEntities<ItemInstance>(player) as List<ItemInstance>;
            
            // Get character's inventory
            Telmero.Inventory.Inventory characterInventory = Repository.Game.InventorySystem.GetInventory(player);

            // Get wardrobe
            List<ItemInstance> items = characterInventory.InventoryItems;
            items.AddRange(characterInventory.Wardrobe);

            // Remove supersets from recipes ( (Bronze Armour+3, Bronze Armour) => (Bronze Armour) )
            List<ItemInstance> filteredRecipes = new List<ItemInstance>();
            // Keeps the first recipe met for each Template and drops later ones with the same
            // Template. This runs before sorting, so which variant survives depends on the order
            // the information system returns. Each check scans the kept list, so the cost grows
            // with the square of the recipe count.
            foreach (ItemInstance recipe in recipes)
            {
                if (!filteredRecipes.Any(delegate(ItemInstance item)
                    {
                        return item.Template == recipe.Template;
                    }))
                filteredRecipes.Add(recipe);
            }

            // Sorting (for consistan results)
            items.Sort(CompareItems);
            filteredRecipes.Sort(CompareItems);

            CreateItemsList(Document, items, "POSSESSIONS");
            CreateItemsList(Document, filteredRecipes, "RECIPES");

            _viewer.Document = Document;
        }

        /// <summary>
        /// The template's content host can be found only after the viewer has loaded, so hooking up
        /// scrolling waits for this event.
        /// </summary>
        private void _viewer_Loaded(object sender, RoutedEventArgs e)
        {
            InitViewer();
        }
        
        private void CreateItemsList(FlowDocument document, List<ItemInstance> items, string headerText)
        {

            // Add Header to a document.
            Paragraph headerParagraph = new Paragraph() { TextAlignment = TextAlignment.Right };

            TextBlock header = new TextBlock()
            {
                Style = (Style)this.FindResource("LeftControlHeaderStyle"),
                Text = headerText
            };

            headerParagraph.Inlines.Add(header);

            document.Blocks.Add(headerParagraph);

            // Add items to a document.
            Paragraph paragraph = new Paragraph();

            foreach (ItemInstance item in items)
            {
                // Create displayed value
                TextBlock block = new TextBlock()
                {
                    Text = item.GameDisplayName,
                    Style = (Style)this.FindResource("LeftControlLabelOuterStyle")
                };

                // The information system decides what is shown here. An available Template allows
                // the red colour, and an available DurabilityMagnitude allows the number.
                if (IsPropertyAvailable("Template", item))
                {
                    if (item.Template.Durability == DurabilityType.Replenishable)
                    {
                        block.Foreground = Brushes.Red;

                        // Attach display value to real item durability
                        if (IsPropertyAvailable("DurabilityMagnitude", item))
                        {
                            EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic(item);
                            // The suffix is the Durability statistic divided by four, truncated
                            // toward zero and made positive. For example, -10 becomes -2 and then
                            // 2, shown as "Name (2)". Any value from -3 to 3 gives 0, and no
                            // suffix is added.
                            int durabilityMagnitude = statistic.GetValue(StatisticKey.Durability) / 4;
                            if(durabilityMagnitude < 0)
                                durabilityMagnitude *= -1;

                            block.Text = string.Format("{0}{1}", item.GameDisplayName, durabilityMagnitude == 0 ? "" : string.Format(" ({0})", durabilityMagnitude));
                        }
                    }
                }

                // The Tag carries the item to block_MouseDown, which reads it back to build the
                // information command.
                block.MouseDown += block_MouseDown;
                block.Tag = item;
                paragraph.Inlines.Add(block);
                paragraph.Inlines.Add(new LineBreak());
            }

            document.Blocks.Add(paragraph);
        }

        private bool IsPropertyAvailable(string propertyName, ItemInstance itemInstance)
        {
            return itemInstance == null ? false : Repository.Game.InformationSystem.IsPropertyAvailable(itemInstance, propertyName);
        }

        /// <summary>
        /// A right-button press is marked handled and does nothing else. Any other button sends the
        /// item from the block's Tag to the command dispatcher.
        /// </summary>
        private void block_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            else
            {
                ItemInstance entityInstance = ((TextBlock)sender).Tag as ItemInstance;
                CommandDispatcher.Instance.SendCommand(this, new Command()
                {
                    CommandKey = CommandEnum.ShowInformationForItem,
                    Param = new InformationParam() { Entity = entityInstance }
                });
            }
        }

        /// <summary>
        /// Looks the content host up again instead of using the cached _scrollViewer, and does
        /// nothing if the template has no such part.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollHost = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;

            // Handle scroll up:
            if (scrollHost != null)
                scrollHost.LineUp();
        }
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            var scrollHost = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;

            // Handle scroll down:
            if (scrollHost != null)
                scrollHost.LineDown();
        }

        /// <summary>
        /// Subscribing only while _scrollViewer is null stops repeated Loaded events from attaching
        /// the handler twice. The buttons are refreshed on every call.
        /// </summary>
        private void InitViewer()
        {
            if (_scrollViewer == null)
            {
                _scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;

                // Handle scroll changing:
                if (_scrollViewer != null)
                   _scrollViewer.ScrollChanged += new ScrollChangedEventHandler(_scrollViewer_ScrollChanged);
            }

            UpdateButtons();
        }

        void _scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// The buttons are shown only when the content is taller than the viewport. Hidden keeps
        /// their layout space, so the list does not shift.
        /// </summary>
        private void UpdateButtons()
        {
            // Perform buttons visibility:
            if (Viewer != null && Viewer.ExtentHeight > Viewer.ViewportHeight)
            {
                Up.Visibility = Visibility.Visible;
                Down.Visibility = Visibility.Visible;

                UpdateEnabled();
            }
            else
            {
                Up.Visibility = Visibility.Hidden;
                Down.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Up is enabled when the view is below the top, and Down when it is above the bottom. For
        /// example, with an extent of 500 and a viewport of 300, ScrollableHeight is 200. At offset
        /// 0 only Down is enabled, and at offset 200 only Up is.
        /// </summary>
        private void UpdateEnabled()
        {
            // Perform buttons availability:
            if(Up != null)
                Up.IsEnabled = Viewer != null && Viewer.VerticalOffset > 0;

            if(Down != null) 
                Down.IsEnabled = Viewer != null && Viewer.VerticalOffset < Viewer.ScrollableHeight;
        }
    }
}

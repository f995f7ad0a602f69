/*
 * Lets the player move item instances between the current location's inventory and their own
 * backpack by drag and drop. Clicking an item shows its name and description. Setting Location,
 * Initialize, or an UpdateCommand rebuilds everything. Each rebuild makes a new
 * ScrollListItemsManager, binds both lists to their collections and registers them with it. A drop
 * is checked by CanAddItem and carried out by PerformInventoryChangeOperation, which edits the
 * collections chosen by list name and then sends an UpdateCommand. The view keeps no view state or
 * scroll offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Inventory;
using Telmero.Storage;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Telmero.UI.Views.Common;
using Telmero.UI.Views.Common.DragManager;
using ContentModel;

namespace Telmero.UI.Views.LocationInventory
{
    public partial class LocationInventory : UserControl, IContentView
    {
        /// <summary>
        /// Replaced on every Update; the previous manager is unregistered and detached from this
        /// view's handlers first.
        /// </summary>
        private ScrollListItemsManager _dragMgr;
        private Location _location;

        /// <summary>
        /// Assigning a location rebuilds the view at once.
        /// </summary>
        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                Update();
            }
        }

        public LocationInventory()
        {
            InitializeComponent();
        }

        #region IContentView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.LocationInventory; }
        }

        /// <summary>
        /// ViewState is always null and assignments are ignored; VerticalOffset is likewise fixed
        /// at 0.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set { }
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

        public void Process(IView source, ICommand command)
        {
            CommandEnum key = command.CommandKey;

            if(key == CommandEnum.UpdateCommand)
            {
                Update();
            }
        }

        public void Initialize(ICommandParam param)
        {
            Update();
        }

        #endregion

        private void Update()
        {
            // With no location nothing is rebuilt, and whatever was shown before stays.
            if(_location != null)
            {
                Player player = Repository.Game.SystemObjects.Player;
                Telmero.Inventory.Inventory playerInventory = Repository.Game.InventorySystem.GetInventory(player);
                _headerTextBlock.Text = _location.GameDisplayName;

                // Detaching from the previous manager before replacing it keeps its events from
                // reaching these handlers.
                if(_dragMgr != null)
                {
                    _dragMgr.UnregisterAll();
                    _dragMgr.ItemDroped -= DragMgr_ItemDroped;
                    _dragMgr.ItemClicked -= DragMgr_ItemClicked;
                }

                _dragMgr = new ScrollListItemsManager(this);
                _dragMgr.ItemDroped += DragMgr_ItemDroped;
                _dragMgr.ItemClicked += DragMgr_ItemClicked;
                _dragMgr.DragArea = _canvas;
                _dragMgr.AllowDrag = true;

                _locationItemsList.ItemsSource = _location.Inventory;
                _locationItemsList.UpdateItems();
                _dragMgr.RegisterList(_locationItemsList);

                _knapsackHeader.Text = string.Format("{0}'s Knapsack", player.GameDisplayName);
                // Removing each handler before adding it keeps exactly one subscription however
                // often Update runs; removing a handler that is not attached does nothing.
                _knapsack.DragOver -= Knapsack_DragOver;
                _knapsack.DragEnter -= Knapsack_DragEnter;
                _knapsack.DragLeave -= Knapsack_DragLeave;
                _knapsack.DragOver += Knapsack_DragOver;
                _knapsack.DragEnter += Knapsack_DragEnter;
                _knapsack.DragLeave += Knapsack_DragLeave;
                _knapsack.ItemsSource = playerInventory.Backpack;
                _knapsack.UpdateItems();
                _dragMgr.RegisterList(_knapsack);

                // Passing null yields an empty document, clearing any description from an earlier
                // click.
                _itemDescription.Document = GetFlowDocument(null);
            }
        }

        private void Knapsack_DragEnter(object sender, DragEventArgs e)
        {
            // The _backgroundItem rectangle from the knapsack's template acts as a drop highlight:
            // entering sets opacity 0.5, and leaving or dropping sets it to 0.
            var backgroundItem = _knapsack.Template.FindName("_backgroundItem", _knapsack) as System.Windows.Shapes.Rectangle;
            backgroundItem.Opacity = 0.5;
        }

        private void Knapsack_DragLeave(object sender, DragEventArgs e)
        {
            var backgroundItem = _knapsack.Template.FindName("_backgroundItem", _knapsack) as System.Windows.Shapes.Rectangle;
            backgroundItem.Opacity = 0;
        }

        private void Knapsack_DragOver(object sender, DragEventArgs e)
        {
            var backgroundItem = _knapsack.Template.FindName("_backgroundItem", _knapsack) as System.Windows.Shapes.Rectangle;
            // Green when CanAddItem allows the dragged item into the knapsack from the current
            // list, red otherwise.
            backgroundItem.Fill = new System.Windows.Media.SolidColorBrush((CanAddItem(_knapsack, _dragMgr.CurrentListView, _dragMgr.DragedItem as ItemInstance)) ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Red);
        }

        private void DragMgr_ItemDroped(object sender, DropEventArgs e)
        {
            ItemInstance item = e.DragItem as ItemInstance;

            // The highlight is hidden on a drop as well as in Knapsack_DragLeave.
            if(e.Dest == _knapsack)
            {
                var backgroundItem = _knapsack.Template.FindName("_backgroundItem", _knapsack) as System.Windows.Shapes.Rectangle;
                backgroundItem.Opacity = 0;
            }

            // A drop into the same list changes nothing; otherwise the item is transferred and
            // both lists are refreshed.
            if((e.Dest != e.Source) && CanAddItem(e.Dest, e.Source, item))
            {
                PerformInventoryChangeOperation(e.Source, e.Dest, item, e.Index);
                e.Dest.UpdateItems();
                e.Source.UpdateItems();
            }
        }

        private void DragMgr_ItemClicked(object sender, EventArgs e)
        {
            ListViewItem listItem = sender as ListViewItem;
            ItemInstance item = listItem.Content as ItemInstance;

            _itemDescription.Document = GetFlowDocument(item);
        }

        /// <summary>
        /// Only the knapsack limits what it accepts, through the backpack check; the same list and
        /// any other destination always return true.
        /// </summary>
        private bool CanAddItem(ScrollList dest, ScrollList source, ItemInstance item)
        {
            if(dest == source)
            {
                return true;
            }

            if(dest == _knapsack)
            {
                var player = Repository.Game.SystemObjects.Player;
                var playerInventory = Repository.Game.InventorySystem.GetInventory(player);
                return playerInventory.IsPossibleAddItemToBackpack(item);
            }

            return true;
        }

        private void PerformInventoryChangeOperation(ScrollList source, ScrollList dest, ItemInstance item, int index)
        {
            var player = Repository.Game.SystemObjects.Player;
            var playerInventory = Repository.Game.InventorySystem.GetInventory(player);
            var itemToTransfer = item as ItemInstance;

            // Lists are matched by control Name, and the removal happens before the addition; a
            // list with any other name is neither removed from nor added to.
            switch(source.Name)
            {
                case "_locationItemsList":
                    _location.Inventory.Remove(itemToTransfer);
                    break;
                case "_knapsack":
                    playerInventory.RemoveItemFromBackpack(itemToTransfer);
                    break;
            }

            switch(dest.Name)
            {
                case "_locationItemsList":
                    _location.Inventory.Add(itemToTransfer);
                    break;
                case "_knapsack":
                    playerInventory.AddItemToBackpack(itemToTransfer);
                    break;
            }

            // Sent only after both the removal and the addition are done.
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.UpdateCommand));
        }

        /// <summary>
        /// A null item gives an empty document. Otherwise the document has two paragraphs: the name
        /// at size 14, trimmed with an ellipsis, and the template's description at size 11,
        /// wrapped.
        /// </summary>
        private System.Windows.Documents.FlowDocument GetFlowDocument(ItemInstance item)
        {
            System.Windows.Documents.FlowDocument doc = new System.Windows.Documents.FlowDocument();

            if(item != null)
            {
                System.Windows.Documents.Paragraph title = new System.Windows.Documents.Paragraph();
                TextBlock name = new TextBlock();
                name.Style = _locationCanvas.FindResource("LabelStyle") as Style;
                name.Text = item.GameDisplayName;
                name.FontSize = 14;
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                title.Inlines.Add(name);
                doc.Blocks.Add(title);

                System.Windows.Documents.Paragraph main = new System.Windows.Documents.Paragraph();
                TextBlock description = new TextBlock();
                description.Style = _locationCanvas.FindResource("LabelStyle") as Style;
                description.TextWrapping = TextWrapping.Wrap;
                description.Text = item.Template.Description;
                description.FontSize = 11;
                main.Inlines.Add(description);
                doc.Blocks.Add(main);
            }

            return doc;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Loads a content view with an empty EmbedParam first, then sends RefreshCommand.
            CommandDispatcher.Instance.SendCommand(this, 
                new Command(CommandEnum.LoadContentViewCommand, 
                            new EmbedParam(null)));

            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.RefreshCommand));
        }
    }
}

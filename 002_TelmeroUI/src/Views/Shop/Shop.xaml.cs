/*
 * Runs a shop screen that lists the items a catalog offers, lets the player mark items to buy by
 * clicking them, and buys or sells in batches when the buttons are pressed. Update, triggered by
 * the Update or RefreshView command, fills the list from the purchase system, rebuilds the click
 * manager, and resets the description and totals. The three ItemsForSold lists are supplied from
 * outside, and the sell totals are recomputed whenever one is set; _itemsForBuy is built here from
 * clicks. Buying and selling both go through Repository.Game systems and then refresh the money
 * label, the shop list and the Inventory views, so Catalog and Inventory must be set before those
 * buttons are used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Inventory;
using Telmero.Statistic;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Common;
using Telmero.UI.Views.Common.DragManager;
using ContentModel;
using Telmero.Storage;
using System.Windows.Media;


namespace Telmero.UI.Views.Shop {

    public partial class Shop : UserControl, IContentView {
        /// <summary>
        /// Items the player has chosen to sell, one list per storage location. SoldItems works out
        /// which inventory location to remove from by comparing a list against these three
        /// references.
        /// </summary>
        private List<ItemInstance> _itemsForSoldInKnapsack;
        private List<ItemInstance> _itemsForSoldInWardrobe;
        private List<ItemInstance> _itemsForSoldInPaperdoll;
        /// <summary>
        /// Running records of what was sold and bought in this view. Items are appended after each
        /// sale or purchase and never removed here.
        /// </summary>
        private List<ItemInstance> _soldItems = new List<ItemInstance>();
        private List<ItemInstance> _buyItems = new List<ItemInstance>();
        /// <summary>
        /// Items currently marked for buying. DragMgr_ItemClicked keeps membership in step with
        /// each row's glow effect.
        /// </summary>
        private List<ItemInstance> _itemsForBuy = new List<ItemInstance>();
        private ScrollListItemsManager _dragMgr;
        private Catalog _catalog;
        private Inventory.Inventory _inventory;


        #region Properties

        public List<ItemInstance> SoldItemsList
        {
            get { return _soldItems; }
            set
            {
                _soldItems = value;
            }
        }

        public List<ItemInstance> BuyItemsList
        {
            get { return _buyItems; }
            set
            {
                _buyItems = value;
            }
        }

        public Inventory.Inventory Inventory
        {
            get { return _inventory; }
            set
            {
                _inventory = value;
            }
        }

        public List<ItemInstance> ItemsForSoldInKnapsack
        {
            get { return _itemsForSoldInKnapsack; }
            set
            {
                _itemsForSoldInKnapsack = value;
                // Each sell-list setter recomputes the sell totals, but
                // UpdateItemsForSoldInformation changes nothing until all three lists are
                // non-null.
                UpdateItemsForSoldInformation();
            }
        }
        public List<ItemInstance> ItemsForSoldInWardrobe
        {
            get { return _itemsForSoldInWardrobe; }
            set
            {
                _itemsForSoldInWardrobe = value;
                UpdateItemsForSoldInformation();
            }
        }
        public List<ItemInstance> ItemsForSoldInPaperdoll
        {
            get { return _itemsForSoldInPaperdoll; }
            set
            {
                _itemsForSoldInPaperdoll = value;
                UpdateItemsForSoldInformation();
            }
        }


        public Catalog Catalog
        {
            get { return _catalog; }
            set
            {
                _catalog = value;
                // Only a SELL catalog shows the sell totals area; any other type hides it, and
                // assigning null leaves its visibility as it was.
                if (value != null)
                {
                    if (_catalog.Type == CatalogType.SELL)
                        _sellInformationArea.Visibility = Visibility.Visible;
                    else
                        _sellInformationArea.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion properties


        public Shop() {
            InitializeComponent();
        }

        public ViewIdentity ViewIdentity {
            get { return ViewIdentity.Shop; }
        }
      
        /// <summary>
        /// This view holds no state of its own: ViewState reads give null, VerticalOffset reads
        /// give 0, and writes to either are discarded.
        /// </summary>
        public IViewState ViewState {
            get { return null; }
            set { }
        }

        public double VerticalOffset {
            get { return 0; }
            set { }
        }

        public void Process(IView source, Telmero.Common.Commands.ICommand command) {
            // Only Update and RefreshView are acted on; other commands are ignored.
            switch (command.CommandKey) {
                case CommandEnum.RefreshView:
                case CommandEnum.Update: Update(); break;
            }
        }

        public void Initialize(ICommandParam param) {
        }


        #region Private methods
        private void Update()
        {
            // Without a catalog there is nothing to list, so the refresh does nothing at all.
            if (_catalog == null)
                return;

            var currentPlayer = Repository.Game.SystemObjects.Player;
            _headerTextBlock.Text = _catalog.GameDisplayName;

            // Заполняет список объектов, которые нужно купить
            var items = Repository.Game.PurchaseSystem.GetAvailiableItems(_catalog);
            _shopItemList.ItemsSource = items;

            // The previous manager's registrations and click handler are removed before a new one
            // is created, so each refresh leaves a single manager wired to this view.
            if (_dragMgr != null)
            {
                _dragMgr.UnregisterAll();
                _dragMgr.ItemClicked -= DragMgr_ItemClicked;
            }
            _dragMgr = new ScrollListItemsManager(this);
            _dragMgr.ItemClicked += DragMgr_ItemClicked;


            _dragMgr.DragArea = _canvas;
            _dragMgr.RegisterList(_shopItemList);


            // Dragging is switched off, so the manager is used here only to report item clicks.
            _dragMgr.AllowDrag = false;

            // A null item yields an empty document, which clears any previous description.
            _itemDescription.Document = this.GetFlowDocument(null);

            // Отображает текущее количество денег игрока
            _yourMoneyLabel.Text = String.Format("{0} $", Repository.Game.StatisticSystem.GetEntityValue(currentPlayer, StatisticKey.Money).ToString());
            this.UpdateItemsForBuyInformation();
        }


        /// <summary>
        /// Щелчок по элементу списка товаров
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragMgr_ItemClicked(object sender, EventArgs e) {

            if (sender == null)
                return;

        

            var item = sender as ListViewItem;


            var data = item.Content as ItemInstance;

           
               
            
            
                    // The row's glow effect doubles as its selection flag. No effect means
                    // unmarked, so a click marks the row and adds its item; a second click clears
                    // the effect and removes the item.
                    if (item.BitmapEffect == null)
                    {

                        MarkItem(item);
                        _itemsForBuy.Add(data);
                        
                    }
                    else
                    {
                        item.BitmapEffect = null;
                        _itemsForBuy.Remove(data);
                        
                    }
                
                

            // The description always shows the clicked item, whether the click marked or unmarked
            // it.
            _itemDescription.Document = this.GetFlowDocument(data);
            this.UpdateItemsForBuyInformation();
        }





        /// <summary>
        /// Sums Template.Worth over the list. An empty list gives 0, and items worth 10, 25 and 40
        /// give 75.
        /// </summary>
        private int GetSelectedItemsCost(List<ItemInstance> list) {
            int totalcost = 0;
            foreach (ItemInstance item in list) { 
                totalcost+=item.Template.Worth;
            }
            return totalcost;
        }
        public void UpdateItemsForBuyInformation() {
            
            if (_itemsForBuy!=null) {
                // For example, two marked items worth 30 and 45 show "Cost to buy 2 items:" and
                // "75 $".
                _buyItemsCountLabel.Text = String.Format("Cost to buy {0} items:", _itemsForBuy.Count);
                _buyItemsSumLabel.Text = String.Format("{0} $", this.GetSelectedItemsCost(_itemsForBuy));
            }
        }
        public void UpdateItemsForSoldInformation() {
            if (ItemsForSoldInPaperdoll != null 
                && ItemsForSoldInWardrobe != null 
                && ItemsForSoldInKnapsack != null) {
                // Totals span all three locations. For example, two knapsack items worth 10 each,
                // one wardrobe item worth 5 and an empty paperdoll list give 3 items and 25 $.
                int totalItemsCount = ItemsForSoldInPaperdoll.Count +  ItemsForSoldInWardrobe.Count +  ItemsForSoldInKnapsack.Count;
                int totalSum = GetSelectedItemsCost(ItemsForSoldInPaperdoll) + GetSelectedItemsCost(ItemsForSoldInWardrobe) + GetSelectedItemsCost(ItemsForSoldInKnapsack);
                _soldItemsCountLabel.Text = String.Format("Value Sold for {0} items:", totalItemsCount);
                _soldItemsSumLabel.Text = String.Format("{0} $", totalSum);
            }
        }
        /// <summary>
        /// The red outer glow is what DragMgr_ItemClicked later reads as marked.
        /// </summary>
        private void MarkItem(ListViewItem item) {
            OuterGlowBitmapEffect effect = new OuterGlowBitmapEffect();
            effect.GlowColor = Colors.Red;
            effect.GlowSize = 3;
            effect.Opacity = 1;
            item.BitmapEffect = effect;
        }
        private void PurchaseButton_Click(object sender, RoutedEventArgs e) {
            var currentPlayer = Repository.Game.SystemObjects.Player;
            // Walks backwards so that removing the current item does not shift the ones still to
            // visit. Items for which CanBuyItem fails stay in _itemsForBuy and are tried again on
            // the next press.
            for (int i = _itemsForBuy.Count - 1; i >= 0; i--) {
                ItemInstance itemInstance = _itemsForBuy[i];
                if (Repository.Game.PurchaseSystem.CanBuyItem(currentPlayer, itemInstance)) {
                    Repository.Game.PurchaseSystem.BuyItem(this.Catalog, currentPlayer, itemInstance);
                    _itemsForBuy.Remove(itemInstance);
                    _buyItems.Add(itemInstance);
                }
            }
            // Money is re-read from the statistic system after the purchases rather than computed
            // locally.
            _yourMoneyLabel.Text = String.Format("{0} $", Repository.Game.StatisticSystem.GetEntityValue(currentPlayer, StatisticKey.Money).ToString());
            this.UpdateLists();
            this.UpdateItemsForBuyInformation();
        }

        private void SoldItems(Player player, List<ItemInstance> list) {
            Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);

            // Iterates backwards for the same reason as the purchase loop. Every item in the list
            // is sold without any affordability-style check, so the list ends empty.
            for (int i = list.Count - 1; i >= 0; i--) {
                ItemInstance itemInstance = list[i];
                Repository.Game.PurchaseSystem.SellItem(this.Catalog, player, itemInstance);

                list.Remove(itemInstance);
                _soldItems.Add(itemInstance);
                // The location is chosen by reference identity: a list that is neither the
                // knapsack nor the wardrobe list is treated as the paperdoll.
                if (list == this.ItemsForSoldInKnapsack)
                    inventory.RemoveItemFromBackpack(itemInstance);
                else if (list == this.ItemsForSoldInWardrobe)
                    inventory.RemoveItemFromWardrobe(itemInstance);
                else
                    inventory.RemoveItemFromPaperdoll(itemInstance);
            }
        }

        /// <summary>
        /// Refreshes the shop list and all three inventory views. This dereferences Inventory, so
        /// it must have been set.
        /// </summary>
        private void UpdateLists() {
            _shopItemList.UpdateItems();
            this.Inventory.UpdateItemsInKnapsack();
            this.Inventory.UpdateItemsInPaperdoll();
            this.Inventory.UpdateItemsInWardrobe();
        }

        private void SoldButton_Click(object sender, RoutedEventArgs e) {
            Player player = Repository.Game.SystemObjects.Player;
            this.SoldItems(player, ItemsForSoldInKnapsack);
            this.SoldItems(player, ItemsForSoldInWardrobe);
            this.SoldItems(player, ItemsForSoldInPaperdoll);
            _yourMoneyLabel.Text = String.Format("{0} $", Repository.Game.StatisticSystem.GetEntityValue(player, StatisticKey.Money).ToString());
            this.UpdateLists();
            // After the three SoldItems calls the sell lists are empty, so the totals recompute to
            // 0 items and 0 $.
            this.UpdateItemsForSoldInformation();
        }
        #endregion Private methods

        #region Helpers
        /// <summary>
        /// Builds two paragraphs: the item's name, trimmed with an ellipsis, and its wrapped
        /// description below. Both are TextBlocks styled with the LabelStyle resource, which
        /// FindResource requires to exist. A null item gives a document with no blocks.
        /// </summary>
        private FlowDocument GetFlowDocument(ItemInstance item)
        {
            FlowDocument document = new FlowDocument();
            if (item != null)
            {
                Paragraph namePar = new Paragraph();
                TextBlock name = new TextBlock();
                name.Style = (Style)this.FindResource("LabelStyle");
                name.Text = item.GameDisplayName;
                name.FontSize = 14;
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                namePar.Inlines.Add(name);
                document.Blocks.Add(namePar);

                Paragraph descPar = new Paragraph();
                TextBlock desc = new TextBlock();
                desc.Style = (Style)this.FindResource("LabelStyle");
                desc.TextWrapping = TextWrapping.Wrap;
                desc.Text = item.Template.Description;
                desc.FontSize = 11;
                descPar.Inlines.Add(desc);
                document.Blocks.Add(descPar);
            }
            return document;
        }
        #endregion Helpers

        /// <summary>
        /// Closing is announced before advancing, and both commands go through the shared
        /// CommandDispatcher with this view as the source.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e) {

            // Закрывает окно магазина
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ViewClosed, new EmbedParam(null)));

            // Переходит к следующему шагу
            CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.NextStep, new EmbedParam(null)));

        }

        private void shopItemList_ToolTipOpening(object sender, ToolTipEventArgs e) {
            if (sender is Grid) {
                // Hit-tests at the mouse position over the element that raised the event, then
                // climbs the visual tree to the enclosing ListViewItem. If none is found, the walk
                // ends at the root, which the ListViewItem check below rejects.
                System.Windows.Point hitTestPoint = Mouse.GetPosition(e.OriginalSource as IInputElement);

                System.Windows.DependencyObject hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(e.OriginalSource as System.Windows.Media.Visual, hitTestPoint).VisualHit;

                while (System.Windows.Media.VisualTreeHelper.GetParent(hitTestResult) != null) {
                    if (hitTestResult is ListViewItem)
                        break;
                    hitTestResult = System.Windows.Media.VisualTreeHelper.GetParent(hitTestResult);
                }
             
               

                if (hitTestResult!=null) {
                    var item = hitTestResult as ListViewItem;
                    if ((item != null) && (item.Content is ItemInstance)) {
                        var tip = sender as Grid;
                        FlowDocument fd = this.GetFlowDocument(item.Content as ItemInstance);
                       
                        // Setting Handled on ToolTipOpening stops the tooltip from opening.
                        if (fd.Blocks.Count == 0)
                        {
                            e.Handled = true;
                        }
                        // The tooltip must hold a StackPanel whose first child is a
                        // FlowDocumentScrollViewer. When that shape is not met, the cast throws
                        // and the tooltip is suppressed instead.
                        try {
                            ((FlowDocumentScrollViewer)((tip.ToolTip as ToolTip).Content as StackPanel).Children[0]).Document = fd;
                        }
                        catch {
                            e.Handled = true;
                        }
                    }
                }
            }
        }
    }
}

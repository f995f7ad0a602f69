/*
 * A WPF view of the player's inventory with three areas: a knapsack list, a wardrobe list and the
 * paperdoll slots held by _playerInventory. All of these are wired into a drag manager that
 * Refresh rebuilds each time. Drops and right-clicks are checked by CanAddItem and then carried
 * out by PerformInventoryChangeOperation on the game's inventory system. That operation updates
 * the player's statistics and dispatches RefreshView. In Shop mode, Initialize creates a Shop that
 * shares this view's three selection lists, and the wardrobe is hidden. In that mode, clicks on
 * items toggle a sale mark when the catalog type is Buy, and any item that is moved loses its
 * mark. Initialize must run before Process or the event handlers, because it sets _mode and _shop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Effects.Param;
using Telmero.Inventory;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Common;
using Telmero.UI.Views.Shop;
using Telmero.UI.Views.Common.DragManager;
using Telmero.UI.Views.EntityInformation;
using Telmero.UI.Views.Information;
using ContentModel;

namespace Telmero.UI.Views.Inventory
{
     public partial class Inventory : UserControl, IContentView
     {
          /// <summary>
          /// These three selection lists are passed by reference to the Shop, and the paperdoll
          /// list also to _playerInventory.SelectedItems. Edits made here are therefore seen there,
          /// and the readonly fields keep those references stable.
          /// </summary>
          private readonly List<ItemInstance> _selectedItemsInKnapsack = new List<ItemInstance>();
          private readonly List<ItemInstance> _selectedItemsInPaperdoll = new List<ItemInstance>();
          private readonly List<ItemInstance> _selectedItemsInWardrobe = new List<ItemInstance>();
          /// <summary>
          /// The merchant catalog from the Shop-mode parameter; item clicks mark items for sale
          /// only when its Type is Buy.
          /// </summary>
          private Catalog _catalog;

          /// <summary>
          /// Replaced on every Refresh, which first unhooks this view's handlers from the previous
          /// instance.
          /// </summary>
          private ScrollListItemsManager _dragMgr;
          private InventoryMode _mode;
          /// <summary>
          /// Created only in Shop mode; the shop button that uses it is visible only in that mode.
          /// </summary>
          private Shop.Shop _shop;

          public Inventory()
          {
               InitializeComponent();
          }


          #region IView Members

          public ViewIdentity ViewIdentity
          {
               get { return ViewIdentity.InventoryView; }
          }

          public IViewState ViewState
          {
               get { return null; }
               set { }
          }

          public double VerticalOffset
          {
               get {return 0;}
               set { }
          }

          #endregion

          #region ICommandControl Members

          public void Process(IView source, ICommand command)
          {
               // Only RefreshView and OnContext are acted on; any other command key is ignored.
               switch (command.CommandKey)
               {
                    case CommandEnum.RefreshView:
                         Refresh();
                         break;
                    case CommandEnum.OnContext:
                         OnContextCommand();
                         break;
               }
          }

          public void Initialize(ICommandParam param)
          {
               // The paperdoll selection is shared before the mode is read, so it is in place in
               // every mode.
               _playerInventory.SelectedItems = _selectedItemsInPaperdoll;

               // The parameter must be a CommandParam with a "Mode" value; in Shop mode it must
               // also carry a "Merchant" value.
               var mode = param as CommandParam;

               _mode = (InventoryMode) mode.GetValue("Mode");
               if (_mode == InventoryMode.Shop)
               {
                    // The shop receives the same list instances that the click and drop handlers
                    // edit.
                    _shop = new Shop.Shop { ItemsForSoldInKnapsack = _selectedItemsInKnapsack, ItemsForSoldInWardrobe = _selectedItemsInWardrobe, ItemsForSoldInPaperdoll = _selectedItemsInPaperdoll };

                    _catalog = mode.GetValue("Merchant") as Catalog;

                    _shop.Catalog = _catalog;
            	    _shop.Inventory = this;

                    // The shop's buy and sell lists are written back into the caller's parameter
                    // so that the sender of Initialize can read them.
                    mode.SetValue("BuyItems", _shop.BuyItemsList);
                    mode.SetValue("SellItems", _shop.SoldItemsList);


                    // Opens the shop as an embedded view and then has it refresh its own contents.
                    var embedCommand = new Command
                                       	{
                                       		CommandKey = CommandEnum.ShowEmbedView,
                                       		Param =
                                       			new EmbedParam(_shop)
                                       	};

                    CommandDispatcher.Instance.SendCommand(this, embedCommand);
                    _shop.Process(this, new Command(CommandEnum.RefreshView));
               }

               Refresh();
          }

          #endregion

          #region Refresh

          private void Refresh()
          {
               // Every call reads the current inventory again rather than caching it, so Refresh
               // always shows the inventory system's present state.
               var inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);

               // clear all
               if (_dragMgr != null)
               {
                    _dragMgr.UnregisterAll();
                    _dragMgr.ItemDroped -= DragMgr_ItemDroped;
                    _dragMgr.DragOverCell -= DragMgr_DragOverCell;
                    _dragMgr.ItemClicked -= DragMgr_ItemClicked;
                    _dragMgr.ItemRightMouseClick -= DragMgr_ItemRightMouseClick;
               }

               _dragMgr = new ScrollListItemsManager(this);
               _dragMgr.ItemDroped += DragMgr_ItemDroped;
               _dragMgr.DragOverCell += DragMgr_DragOverCell;
               _dragMgr.ItemClicked += DragMgr_ItemClicked;
               _dragMgr.ItemRightMouseClick += DragMgr_ItemRightMouseClick;
               // Dragged item visuals are drawn on _canvas.
               _dragMgr.DragArea = _canvas;

               _knapsackHeader.Text = "Knapsack";
               _knapsack.ItemsSource = inventory.Backpack;
               _knapsack.UpdateItems();
               // Only lists registered with the drag manager can be dragged from or dropped onto.
               _dragMgr.RegisterList(_knapsack);


               // The wardrobe is bound and registered only outside Shop mode; in Shop mode it
               // stays hidden and unregistered, and the shop button is shown in its place.
               if (_mode != InventoryMode.Shop)
               {
                    _wardrobHeader.Text = "Wardrobe";
                    _wardrobHeader.Visibility = Visibility.Hidden;
                    _wardrobe.ItemsSource = inventory.Wardrobe;
                    _wardrobe.UpdateItems();
                    _dragMgr.RegisterList(_wardrobe);

                    _wardrobe.Visibility = Visibility.Visible;
                    _wardrobHeader.Visibility = Visibility.Visible;
                    _showShopButton.Visibility = Visibility.Hidden;
               }
               else
               {
                    _wardrobe.Visibility = Visibility.Hidden;
                    _wardrobHeader.Visibility = Visibility.Hidden;
                    _showShopButton.Visibility = Visibility.Visible;
               }

               // The paperdoll is filled first, and only then is the new drag manager handed to
               // it.
               UpdatePaperdoll();

               _playerInventory.DragMgr = _dragMgr;

               UpdateMoney();
          }

          private void UpdateMoney()
          {
               Player player = Repository.Game.SystemObjects.Player;
               // Shows the player's Money statistic as plain text.
               _money.Text = Repository.Game.StatisticSystem.GetEntityValue(player, StatisticKey.Money).ToString();
          }

          private void OnContextCommand()
          {

               // Lists every item the player holds and sends it in an EntityInfoParam with the
               // ShowContext command.
               var document = GenerateContextDocument();
               var param = new EntityInfoParam {Document = document};

               CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowContext, param));
          }

          private FlowDocument GenerateContextDocument()
          {
               var docHelper = new FlowDocumentHelper(this);

               var inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);

               FillItemList(docHelper, inventory.Paperdoll);
               FillItemList(docHelper, inventory.Backpack);
               FillItemList(docHelper, inventory.Wardrobe);

               // Returns null when no item produced a block, so the ShowContext parameter carries
               // neither a Document nor Info text.
               return docHelper.Document.Blocks.Count > 0 ? docHelper.Document : null;
          }

          private void FillItemList(FlowDocumentHelper documentHelper, List<ItemInstance> list)
          {
               // The TextBlock is only a temporary holder for the text and tag and is never added
               // to the visual tree; each item becomes a link whose tag is the ItemInstance
               // itself.
               TextBlock button;
               foreach (var item in list)
               {
                    button = new TextBlock();
                    button.Tag = item;
                    button.Text = item.GameDisplayName;
                    documentHelper.AddLink(button.Text, button.Tag);
               }
          }

          private void UpdatePaperdoll()
          {
               Player player = Repository.Game.SystemObjects.Player;

               _playerInventory.Fill();
               // ChancePercent is set from the KnapsackMass statistic; the drop and right-click
               // handlers repeat this after each move.
               _playerInventory.ChancePercent =
                    Repository.Game.StatisticSystem.GetEntityStatistic(player).GetValue(StatisticKey.KnapsackMass);

          }

          #endregion


          #region ItemClicked

          /// <summary>
          /// The blue glow also serves as the selection state: DragMgr_ItemClicked treats a
          /// non-null BitmapEffect as "already marked".
          /// </summary>
          private static void MarkItem(ListViewItem item)
          {
               var eff = new OuterGlowBitmapEffect();
               eff.GlowColor = Colors.Blue;
               eff.GlowSize = 3.0;
               eff.Opacity = 1.0;
               item.BitmapEffect = eff;
          }

          /// <summary>
          /// Decides whether item may move from source to dest, based on the source list, the
          /// destination list and the item's type. For example, a paperdoll slot with Magnitude 2
          /// that already holds 2 items rejects every item, and a slot of another type rejects the
          /// item outright.
          /// </summary>
          private bool CanAddItem(ScrollList dest, ScrollList source, ItemInstance item)
          {
               var inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);


               // Dropping onto the list an item came from, or into the wardrobe, is always allowed
               // here; the drop handler rejects same-list drops separately.
               if (dest == source || dest == _wardrobe)
                    return true;

               if (dest == _knapsack)
               {
                    // Only a move out of the wardrobe asks the inventory system about room in the
                    // backpack; a move from a paperdoll slot is allowed without that check.
                    if (source == _wardrobe)
                         return inventory.IsPossibleAddItemToBackpack(item);
               } // dest == paperdoll
               else
               {
                    // Any destination other than the knapsack or wardrobe is a paperdoll slot,
                    // whose Tag holds the ItemType it accepts.
                    var typeOfDestItems = dest.Tag as ItemType;

                    if (dest.Items.Count == typeOfDestItems.Magnitude || item.Template.ItemType != typeOfDestItems)
                         return false;

                    // A move from the wardrobe to a slot also needs the inventory system's
                    // approval; moves from the knapsack or another slot pass once the count and
                    // type checks succeed.
                    if (source == _wardrobe)
                         return inventory.IsPossibleAddItemToPaperdoll(item);
               }

               return true;

          }

          #endregion


          #region Change Inventory operation

          public void UpdateItemsInPaperdoll()
          {
               UpdatePaperdoll();
          }

          public void UpdateItemsInKnapsack()
          {
               _knapsack.UpdateItems();
          }

          public void UpdateItemsInWardrobe()
          {
               _wardrobe.UpdateItems();
          }

          /// <summary>
          /// The lists are told apart by their XAML names, so "_wardrobe" and "_knapsack" must
          /// match the controls' names. Any other name is treated as a paperdoll slot, and for
          /// those the slot's bound collection is also edited directly.
          /// </summary>
          private void PerformInventoryChangeOperation(ScrollList source, ScrollList dest, ItemInstance itemInstance,
                                                       int index)
          {
               var inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);


               // delete from source
               switch (source.Name)
               {
                    case "_wardrobe":
                         inventory.RemoveItemFromWardrobe(itemInstance);
                         break;
                    case "_knapsack":
                         inventory.RemoveItemFromBackpack(itemInstance);
                         break;
                    default:
                         inventory.RemoveItemFromPaperdoll(itemInstance);
                         var sourceCollection = source.ItemsSource as IList;
                         sourceCollection.Remove(itemInstance);
                         break;
               }

               // insert to dest

               switch (dest.Name)
               {
                    case "_wardrobe":
                         inventory.AddItemToWardrobe(itemInstance);
                         break;
                    case "_knapsack":
                         inventory.AddItemToBackpack(itemInstance);
                         break;
                    default:
                         inventory.AddItemToPaperdoll(itemInstance);
                         var destCollection = dest.ItemsSource as IList;
                         // An index of -1 appends the item to the slot's collection; any other
                         // value inserts it at that position.
                         if (index == -1)
                              destCollection.Add(itemInstance);
                         else
                              destCollection.Insert(index, itemInstance);
                         break;
               }

               // Statistics are recalculated after the move so that KnapsackMass and similar
               // values are current before the refresh and before the callers read ChancePercent.
               Repository.Game.StatisticSystem.GetEntityStatistic(Repository.Game.SystemObjects.Player).Update();

               // Sent through the dispatcher rather than by calling Refresh directly; Process
               // calls Refresh when it receives this command key.
               CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.RefreshView));
          }

          #endregion

          #region Shop

          /// <summary>
          /// Shows the embedded shop again after it has been closed; _shop is set because the
          /// button is visible only in Shop mode.
          /// </summary>
          private void ShowShopButton_Click(object sender, RoutedEventArgs e)
          {
               var embedCommand = new Command
                                          {
                                               CommandKey = CommandEnum.ShowEmbedView,
                                               Param = new EmbedParam(_shop)
                                          };

               CommandDispatcher.Instance.SendCommand(this, embedCommand);
          }

          #endregion

          private void UserControl_Unloaded(object sender, RoutedEventArgs e)
          {
               // Clears the dispatcher's IsSynchro flag when this view is unloaded.
               CommandDispatcher.Instance.IsSynchro = false;
          }


          #region Knapsack Event Handlers

          private void Knapsack_DragEnter(object sender, DragEventArgs e)
          {
               // Entering the knapsack shows its background at half opacity, coloured by whether
               // the dragged item may be dropped.
               Rectangle rect = FillKnapsackRect();

               rect.Opacity = 0.5;
          }

          private Rectangle FillKnapsackRect()
          {
               // Looks up the "_backgroundItem" rectangle inside the knapsack's control template,
               // so the template must contain an element with that name.
               var rect = _knapsack.Template.FindName("_backgroundItem", _knapsack) as Rectangle;
               bool canDragItem = CanAddItem(_knapsack, _dragMgr.CurrentListView, _dragMgr.DragedItem as ItemInstance);

               rect.Fill = new SolidColorBrush(canDragItem ? Colors.Green : Colors.Red);

               return rect;
          }


          private void Knapsack_DragLeave(object sender, DragEventArgs e)
          {
               var rect = _knapsack.Template.FindName("_backgroundItem", _knapsack) as Rectangle;

               // Leaving the knapsack hides the background by setting its opacity to zero rather
               // than removing its colour.
               rect.Opacity = 0;
          }

          private void Knapsack_DragOver(object sender, DragEventArgs e)
          {
               // Recolours the background on every drag-over, because validity depends on the item
               // and source list currently reported by the drag manager.
               FillKnapsackRect();
          }

          #endregion

          #region DragManager Event Handlers

          private void DragMgr_DragOverCell(object sender, DragOverCellEventArgs e)
          {
               // Moving within the same cell leaves its glow alone, so the effect is not rebuilt
               // on every mouse move.
               if (e.OldBorder == e.NewBorder)
                    return;

               if (e.OldBorder != null)
                    e.OldBorder.BitmapEffect = null;

               if (e.NewBorder != null)
               {
                    var eff = new OuterGlowBitmapEffect();
                    // The new cell glows green when CanAddItem allows the drop and red when it
                    // does not.
                    eff.GlowColor = CanAddItem(e.Dest, e.Source, e.DragItem as ItemInstance) ? Colors.Green : Colors.Red;
                    eff.GlowSize = 4.0;
                    eff.Opacity = 1.0;
                    e.NewBorder.BitmapEffect = eff;
               }
          }

          private void DragMgr_ItemDroped(object sender, DropEventArgs e)
          {
               var itemInstance = e.DragItem as ItemInstance;

               // The knapsack highlight is cleared before the validity check, so a rejected drop
               // also removes it.
               if (e.Dest == _knapsack)
               {
                    var rect = _knapsack.Template.FindName("_backgroundItem", _knapsack) as Rectangle;

                    rect.Opacity = 0;
               }

               // A drop back onto its own list, or one CanAddItem forbids, leaves the inventory
               // unchanged.
               if (e.Dest == e.Source || !CanAddItem(e.Dest, e.Source, e.DragItem as ItemInstance))
                    return;

               PerformInventoryChangeOperation(e.Source, e.Dest, e.DragItem as ItemInstance, e.Index);


               _playerInventory.ChancePercent =
                    Repository.Game.StatisticSystem.GetEntityStatistic(Repository.Game.SystemObjects.Player).GetValue(
                         StatisticKey.KnapsackMass);

               // Both lists are redrawn, because each one has changed.
               e.Dest.UpdateItems();
               e.Source.UpdateItems();

               if (_mode == InventoryMode.Shop)
               {
                    // A moved item is removed from its sale selection. The knapsack and wardrobe
                    // lists are checked by source, and the paperdoll list is checked in all other
                    // cases. The shop then recounts its sale information.
                    if (e.Source == _knapsack && _selectedItemsInKnapsack.Contains(itemInstance))
                    {
                         _selectedItemsInKnapsack.Remove(itemInstance);
                    }
                    else if (e.Source == _wardrobe && _selectedItemsInWardrobe.Contains(itemInstance))
                    {
                         _selectedItemsInWardrobe.Remove(itemInstance);
                    }
                    else if (_selectedItemsInPaperdoll.Contains(itemInstance))
                    {
                         _selectedItemsInPaperdoll.Remove(itemInstance);
                    }
                    _shop.UpdateItemsForSoldInformation();
               }
          }

          private void DragMgr_ItemClicked(object sender, EventArgs e)
          {
               if (sender == null)
                    return;

               // sender is the clicked ListViewItem; an item whose content is not an ItemInstance
               // is ignored.
               var item = sender as ListViewItem;
               var itemInstance =  item.Content as ItemInstance;

               if (itemInstance == null)
                    return;

               // Sale marking applies only in Shop mode with a catalog of type Buy; otherwise,
               // including in Shop mode with another catalog type, the click shows the item's
               // information.
               if (_mode == InventoryMode.Shop && _catalog != null && _catalog.Type == CatalogType.Buy)
               {
                    // With no effect present, the item is marked and added to the selection list
                    // for the list it was clicked in; with an effect present, it is unmarked and
                    // removed.
                    if (item.BitmapEffect == null)
                    {
                         MarkItem(item);
                         if (_dragMgr.CurrentListView == _knapsack)
                         {
                              if (!_selectedItemsInKnapsack.Contains(itemInstance))
                                   _selectedItemsInKnapsack.Add(itemInstance);
                         }
                         else if (_dragMgr.CurrentListView == _wardrobe)
                         {
                              if (!_selectedItemsInWardrobe.Contains(itemInstance))
                                   _selectedItemsInWardrobe.Add(itemInstance);
                         }
                         else
                         {
                              if (!_selectedItemsInPaperdoll.Contains(itemInstance))
                                   _selectedItemsInPaperdoll.Add(itemInstance);
                         }
                    }
                    else
                    {
                         item.BitmapEffect = null;

                         if (_dragMgr.CurrentListView == _knapsack)
                         {
                              if (_selectedItemsInKnapsack.Contains(itemInstance))
                                   _selectedItemsInKnapsack.Remove(itemInstance);
                         }
                         else if (_dragMgr.CurrentListView == _wardrobe)
                         {
                              if (_selectedItemsInWardrobe.Contains(itemInstance))
                                   _selectedItemsInWardrobe.Remove(itemInstance);
                         }
                         else
                         {
                              if (_selectedItemsInPaperdoll.Contains(itemInstance))
                                   _selectedItemsInPaperdoll.Remove(itemInstance);
                         }
                    }

                    // The same list references are assigned back to the shop.
                    _shop.ItemsForSoldInKnapsack = _selectedItemsInKnapsack;
                    _shop.ItemsForSoldInWardrobe = _selectedItemsInWardrobe;
                    _shop.ItemsForSoldInPaperdoll = _selectedItemsInPaperdoll;
               }
               else
               {
                    // Sends the item wrapped in an InformationParam to whatever view handles
                    // ShowContext.
                    var info = new Command
                               	{
                               		CommandKey = CommandEnum.ShowContext,
                               		Param = new InformationParam { Entity = itemInstance }
                               	};
                    CommandDispatcher.Instance.SendCommand(this, info);
               }
          }

          private void DragMgr_ItemRightMouseClick(object sender, RightMouseClickEventArgs e)
          {
               var itemInstance = e.ClickedItem as ItemInstance;
               var source = e.Source;

               ScrollList dest;

               // The destination depends on where the item was right-clicked. Wardrobe and
               // knapsack items go to a paperdoll slot found by _playerInventory. Paperdoll items
               // go to the knapsack when CanAddItem allows it, and otherwise to the wardrobe.
               if (source == _wardrobe)
               {
                    dest = _playerInventory.FindWardrobeDestinationScrollView(itemInstance);
               }
               else if (source == _knapsack)
               {
                    dest = _playerInventory.FindKnapsackDestinationScrollView(itemInstance);
               }
               else if (CanAddItem(_knapsack, source, itemInstance))
               {
                    dest = _knapsack;
               }
               else
               {
                    dest = _wardrobe;
               }

               if (dest == _knapsack)
               {
                    var rect = _knapsack.Template.FindName("_backgroundItem", _knapsack) as Rectangle;

                    rect.Opacity = 0;
               }

               // A null destination, meaning no suitable slot was found, ends the action, as do a
               // destination equal to the source and a move CanAddItem refuses.
               if (dest == null || dest == source || !CanAddItem(dest, source, itemInstance))
                    return;

               // Right-click moves always pass -1, so a moved item is appended to the end of a
               // slot's collection.
               PerformInventoryChangeOperation(source, dest, itemInstance, -1);

               _playerInventory.ChancePercent =
                    Repository.Game.StatisticSystem.GetEntityStatistic(Repository.Game.SystemObjects.Player).GetValue(
                         StatisticKey.KnapsackMass);

               dest.UpdateItems();
               source.UpdateItems();

               // A moved item loses its sale mark, and the shop is told to recount.
               if (_mode == InventoryMode.Shop)
               {
                    if (source == _knapsack && _selectedItemsInKnapsack.Contains(itemInstance))
                    {
                         _selectedItemsInKnapsack.Remove(itemInstance);
                    }
                    else if (source == _wardrobe && _selectedItemsInWardrobe.Contains(itemInstance))
                    {
                         _selectedItemsInWardrobe.Remove(itemInstance);
                    }
                    else if (_selectedItemsInPaperdoll.Contains(itemInstance))
                    {
                         _selectedItemsInPaperdoll.Remove(itemInstance);
                    }
                    _shop.UpdateItemsForSoldInformation();
               }
          }

          #endregion

     }
}

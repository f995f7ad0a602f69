/*
 * Shows the player's paperdoll as pages of up to ten rows, one row per item type, each with a name
 * label and a ScrollList of that type's items. Fill rebuilds the rows for the current Page, while
 * Update only swaps the items of rows that already exist. MarkSelectedItems puts a glow on items
 * whose Guid is in the selection. When a drag manager is set, each row's list is registered with
 * it and unregistered when the rows are rebuilt. The destination lookups return the row for an
 * item's type or, if the inventory allows, a list built apart from the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using System.Windows.Threading;
using Common;
using ContentModel;
using Telmero.Storage;
using Telmero.UI.Views.Common.DragManager;

namespace Telmero.UI.Views.Inventory
{
	/// <summary>
	/// Логика взаимодействия для CharacterInventory.xaml
	/// </summary>
	public partial class CharacterInventory : UserControl
	{
		/// <summary>
		/// Shown as text in _chancePercentText; the text changes only when the value does.
		/// </summary>
		int _chancePercent = 0;
		ScrollListItemsManager _dragMgr;
		readonly List<ScrollList> _scrollLists = new List<ScrollList>();
		/// <summary>
		/// Zero-based page index; page p covers item types p*10 to p*10+9.
		/// </summary>
		int _page = 0;
		/// <summary>
		/// Applied again after each page change, because Fill creates new, unmarked lists.
		/// </summary>
		List<ItemInstance> _selectedItems = null;

		public CharacterInventory()
		{
			InitializeComponent();
		}

		public List<ItemInstance> SelectedItems
		{
			get
			{
				return _selectedItems;
			}
			set
			{
				_selectedItems = value;
			}
		}

		public ScrollListItemsManager DragMgr
		{
			get
			{
				return _dragMgr;
			}
			set
			{
				// Setting a manager registers the rows that already exist; rows made later by Fill
				// register themselves.
				_dragMgr = value;
				if (_dragMgr != null)
				{
					RegisterScrollLists();
				}
			}
		}

		public int Page
		{
			get
			{
				return _page;
			}
			set
			{
				// Equal or out-of-range values are ignored, so the next and previous buttons do
				// nothing at the ends; with 23 types only 0, 1 and 2 are accepted.
				if (_page != value && value >= 0 && value < PageCount)
				{
					_page = value;
					Fill();
					MarkSelectedItems(SelectedItems);
				}
			}
		}

		public int ChancePercent
		{
			get
			{
				return _chancePercent;
			}
			set
			{
				if (_chancePercent != value)
				{
					_chancePercent = value;
					_chancePercentText.Text = string.Format("{0} %", _chancePercent);
				}
			}
		}

		public int PageCount
		{
			get
			{
				Player player = Repository.Game.SystemObjects.Player;
				Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(player);
				List<ItemType> itemTypes = inventory.GetItemTypesForPaperdoll();
				// 23 types give Ceiling(2.3) = 3 pages; with no types the count is 0 and no Page
				// value is accepted.
				return (int)Math.Ceiling(itemTypes.Count / 10.0);
			}
		}

		public List<ScrollList> ScrollLists
		{
			get
			{
				return _scrollLists;
			}
		}

		public void Update()
		{
			Player player = Repository.Game.SystemObjects.Player;
			Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(player);
			List<ItemType> itemTypes = inventory.GetItemTypesForPaperdoll();

			for (int i = 0; i < _scrollLists.Count; i++)
			{
				// Row i on page p maps to type p*10+i, the same mapping Fill used; only
				// ItemsSource is replaced and the rows stay.
				ItemType type = itemTypes[Page * 10 + i];
				_scrollLists[i].ItemsSource = inventory.GetPaperdollItems(type);
			}
		}

		private void ClearOldScrollLists()
		{
			//Пересоздаем все ScrollList"ы
			if (_dragMgr != null)
			{
				foreach (ScrollList item in ScrollLists)
				{
					// Lists leave the drag manager before the panel and _scrollLists are emptied.
					_dragMgr.Ungister(item);
				}
			}

			_itemsPanel.Children.Clear();
			ScrollLists.Clear();
		}

		public void Fill()
		{
			ClearOldScrollLists();

			Player player = Repository.Game.SystemObjects.Player;
			Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(player);
			List<ItemType> itemTypes = inventory.GetItemTypesForPaperdoll();

			// A page past the end leaves the panel empty.
			if (Page * 10 >= itemTypes.Count)
			{
				return;
			}

			// On page 2 with 23 types, i runs from 20 to 22, which gives three rows.
			for (int i = Page * 10; i < Math.Min((Page + 1) * 10, itemTypes.Count); i++)
			{
				ItemType type = itemTypes[i];

				Grid grid = new Grid
				{
					Margin = new Thickness(0)
				};

				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				// The name column is fixed at 70; the list column takes the rest.
				grid.ColumnDefinitions[0].Width = new GridLength(70);

				TextBlock nameText = new TextBlock()
				{
					Text = type.GameDisplayName,
					VerticalAlignment = System.Windows.VerticalAlignment.Center,
					Style = (Style)FindResource("LabelStyle"),
					FontSize = 16
				};

				List<ItemInstance> items = inventory.GetPaperdollItems(type);

				// BordersCount is capped at 4, so a type with Magnitude 6 shows 4. Tag holds the
				// type so that FindDestinationScrollView can match rows.
				ScrollList scrollView = new ScrollList()
				{
					Style = (Style)FindResource("ItemsListStyle"),
					BordersCount = Math.Min(4, type.Magnitude),
					ItemsSource = items,
					Tag = type
				};

				if (_dragMgr != null)
				{
					_dragMgr.RegisterList(scrollView);
				}

				// Scroll buttons are hidden when the type holds fewer than 5 items or is already
				// full; for Magnitude 6 they hide with 6 items and show with 3.
				if (type.Magnitude < 5)
				{
					scrollView.ScrollButtonsVisible = Visibility.Hidden;
				}
				if (items.Count >= type.Magnitude)
				{
					scrollView.ScrollButtonsVisible = Visibility.Hidden;
				}

				// Lists are added in row order, which the index mapping in Update relies on.
				_scrollLists.Add(scrollView);

				grid.Children.Add(nameText);
				grid.Children.Add(scrollView);

				Grid.SetColumn(nameText, 0);
				Grid.SetColumn(scrollView, 1);

				this._itemsPanel.Children.Add(grid);
			}
		}

		public void MarkSelectedItems(List<ItemInstance> selectedItems)
		{
			if (selectedItems == null)
			{
				return;
			}

			foreach (ScrollList list in ScrollLists)
			{
				list.ApplyTemplate();

				// The foreach casts each entry of Items to ListViewItem and reads its Content as
				// the ItemInstance.
				foreach (ListViewItem listItem in list.Items)
				{
					ItemInstance instance = (listItem.Content as ItemInstance);

					if (IsItemSelected(instance, selectedItems))
					{
						MarkItem(listItem);
					}
				}
			}
		}

		public ScrollList FindWardrobeDestinationScrollView(ItemInstance itemInstance)
		{
			return FindDestinationScrollView(itemInstance, ItemSource.Wardrobe);
		}

		public ScrollList FindKnapsackDestinationScrollView(ItemInstance itemInstance)
		{
			return FindDestinationScrollView(itemInstance, ItemSource.Knapsack);
		}

		/// <summary>
		/// Nothing here removes the glow; only lists newly built by Fill start unmarked.
		/// </summary>
		private void MarkItem(ListViewItem item)
		{
			OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
			glow.GlowColor = Colors.Blue;
			glow.GlowSize = 3;
			glow.Opacity = 1;
			item.BitmapEffect = glow;
		}

		/// <summary>
		/// Matches by Guid, so a different object for the same item counts as selected.
		/// </summary>
		private bool IsItemSelected(ItemInstance instance, List<ItemInstance> selectedItems)
		{
			foreach (ItemInstance item in selectedItems)
			{
				if (item.Guid == instance.Guid)
				{
					return true;
				}
			}

			return false;
		}

		private void RegisterScrollLists()
		{
			foreach (ScrollList list in ScrollLists)
			{
				_dragMgr.RegisterList(list);
			}
		}

		/// <summary>
		/// Chooses which inventory check FindDestinationScrollView applies before building a new
		/// list.
		/// </summary>
		enum ItemSource
		{
			Wardrobe,
			Knapsack
		}

		private void TransparentButton_Click(object sender, RoutedEventArgs e)
		{
			Page++;
		}

		private void TransparentButton_Click_1(object sender, RoutedEventArgs e)
		{
			Page--;
		}

		/// <summary>
		/// A row whose Tag type matches the item's type is returned with no inventory check.
		/// Otherwise the check for the source runs, and if it passes a new list is returned that is
		/// not added to the panel, _scrollLists or the drag manager.
		/// </summary>
		private ScrollList FindDestinationScrollView(ItemInstance itemInstance, ItemSource itemSource)
		{
			if (itemInstance == null)
			{
				return null;
			}

			foreach (ScrollList view in ScrollLists)
			{
				ItemType type = view.Tag as ItemType;

				if (itemInstance.Template.ItemType == type)
				{
					return view;
				}
			}

			Player player = Repository.Game.SystemObjects.Player;
			Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(player);

			if (itemSource == ItemSource.Wardrobe)
			{
				// Проверим, что можно добавить предмет в гардероб.
				if (!inventory.IsPossibleAddItemToPaperdoll(itemInstance))
				{
					return null;
				}
			}

			if (itemSource == ItemSource.Knapsack)
			{
				if (!inventory.IsPossibleTransferItemFromBackPackToPaperdoll(itemInstance))
				{
					return null;
				}
			}

			ItemType itemType = itemInstance.Template.ItemType;
			ScrollList scrollView = new ScrollList()
			{
				Style = (Style)FindResource("ItemsListStyle"),
				BordersCount = Math.Min(4, itemType.Magnitude),
				ItemsSource = inventory.GetPaperdollItems(itemType),
				Tag = itemType
			};

			return scrollView;
		}
	}
}

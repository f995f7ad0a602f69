using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telmero.Core.Interfaces;
using Telmero.UI.Controls;
using Telmero.UI.Utilities;

namespace Telmero.UI.Views.Common.DragManager
{
	/// <summary>
	/// Handles the drag and drop of items in a listview
	/// </summary>
	/// <remarks>
	/// There is no Drop event handler.  Instead, attach an event handler to the
	/// Drop event of the AdornedItemsControl or one of its parent elements.
	/// </remarks>
	public class ScrollListItemsManager
	{
		/// <summary>
		/// Gets the owner of the ScrollListItemsManager
		/// </summary>
		public IContentView Owner { get; private set; }

		#region Public Properties

		private ObservableCollection<ListView> _registeredLists = new ObservableCollection<ListView>();

		/// <summary>
		/// Gets or sets the ListViews containing draggable items.
		/// <para>
		/// Can be null. But not an empty collection.
		/// </para>
		/// </summary>
		public ObservableCollection<ListView> RegisteredLists
		{
			get { return _registeredLists; }
			// Replacing the collection leaves the old lists' handlers attached; UnregisterAll
			// walks only the current collection.
			set { _registeredLists = value; }
		}

		/// <summary>
		/// Gets or sets whether items can be dragged
		/// within the collection of items of the current ListView
		/// </summary>
		public bool AllowDrag
		{
			get { return _allowDrag; }
			set { _allowDrag = value; }
		}

		#endregion // Public Properties

		#region Data
		// True if the drag adorner should be created and displayed
		private bool ShowDragAdornerResolved
		{
			// An adorner at opacity 0 would be invisible, so none is created.
			get { return ShowDragAdorner && DragAdornerOpacity > 0.0; }
		}

		// The object that currently appears to be selected
		private object ItemUnderDragCursor
		{
			get { return _itemUnderDragCursor; }
			set { _itemUnderDragCursor = value; }
		}

		// Indicates whether the mouse cursor is over a scrollbar in the ListView
		private bool IsMouseOverScrollbar
		{
			get
			{
				// Mouse position relative to the ListView control
				Point ptMouse = MouseUtilities.GetMousePosition(_currentScrollList);

				// Perform hit test going up from the control
				HitTestResult result = VisualTreeHelper.HitTest(_currentScrollList, ptMouse);
				// Nothing was hit, for example when the point lies outside the list.
				if (result == null)
				{
					return false;
				}

				// Get the object that was hit
				DependencyObject hitObject = result.VisualHit;

				// Walk up the element tree, looking for a scroll bar
				while (hitObject != null)
				{
					// Walks up until a ScrollBar or the root is found. Elements that are not
					// visuals are climbed through the logical tree.
					if (hitObject is ScrollBar)
					{
						return true;
					}
					else if (hitObject is Visual || hitObject is System.Windows.Media.Media3D.Visual3D)
					{
						hitObject = VisualTreeHelper.GetParent(hitObject);
					}
					else
					{
						// VisualTreeHelper works with objects of type Visual or Visual3D.
						// If the current object is not derived from Visual or Visual3D,
						// then use the LogicalTreeHelper to find the parent element.
						hitObject = LogicalTreeHelper.GetParent(hitObject);
					}
				}

				return false;
			}
		}

		// Returns the index of the ListViewItem underneath the
		// mouse cursor.  If the mouse cursor is not over a ListViewItem, -1 is returned.
		private int IndexUnderDragCursor
		{
			get
			{
				int index = -1;
				// The first item under the mouse wins; an empty list gives -1.
				for (int i = 0; i < _currentScrollList.Items.Count; ++i)
				{
					ListViewItem item = _currentScrollList.Items[i];
					if (MouseUtilities.IsMouseOver(item))
					{
						index = i;
						break;
					}
				}
				return index;
			}
		}

		// Determines whether the user has moved the cursor beyond the drag threshold
		private bool HasCursorLeftDragThreshold
		{
			get
			{
				// No item was pressed, so the threshold is never treated as crossed.
				if (_indexToSelect < 0)
				{
					return false;
				}

				ListViewItem item =
					GetListViewItem(CurrentListView, _indexToSelect);

				if (item == null)
				{
					return false;
				}

				// In case the cursor is at the very top or bottom of the ListViewItem
				// we want to make the vertical threshold very small so that dragging over
				// an adjacent item does not select it.
				Rect bounds = VisualTreeHelper.GetDescendantBounds(item);
				// The press point is moved into item coordinates so its distance from the item's
				// top and bottom edges can be measured.
				Point ptInItem = DragArea.TranslatePoint(_ptMouseDown, item);

				// Half the height nearest the press point, doubled. An item 20 high pressed at Y=3
				// gives Min(3, 17) * 2 = 6, so the vertical threshold cannot exceed 6 near an
				// edge.
				double marginMinimum =
					Math.Min(Math.Abs(ptInItem.Y), Math.Abs(bounds.Height - ptInItem.Y)) * 2.0;

				// Now get the max size for each distance.
				double XMax = SystemParameters.MinimumHorizontalDragDistance * 2;

				double YMax =
					Math.Min(SystemParameters.MinimumVerticalDragDistance, marginMinimum) * 2.0;

				var maxSize = new Size(XMax, YMax);
				// The box is centred on the press point. With horizontal and vertical minimums of
				// 4 and the margin above, it is 8 wide and 8 high, reaching 4 either way.
				var bound = new Rect(_ptMouseDown, maxSize);

				// Position it's upper-left corner.
				bound.Offset(maxSize.Width / -2.0, maxSize.Height / -2.0);

				Point ptInWindow = MouseUtilities.GetMousePosition(DragArea);

				return !bound.Contains(ptInWindow);
			}
		}

		// Determines whether a drag threshold has been exceeded
		private bool CanStartDragOperation
		{
			get
			{
				// The left mouse button must be pressed
				if (Mouse.LeftButton != MouseButtonState.Pressed)
				{
					return false;
				}

				// A drag must have been initiated
				if (!_canInitiateDrag)
				{
					return false;
				}

				// The item being dragged must be known
				if (_indexToSelect == -1)
				{
					return false;
				}

				// The mouse cursor must have moved beyond a threshold
				if (!HasCursorLeftDragThreshold)
				{
					return false;
				}

				// Dragging must be allowed
				if (!AllowDrag)
				{
					return false;
				}

				return true;
			}
		}
		#region Private

		/// <summary>
		/// Allow the code to modify _allowDrag
		/// </summary>
		private bool _allowDrag = true;
		#endregion

		#region Public Methods

		#region public methods

		/// <summary>
		/// Creates a new manager for the given owner view
		/// </summary>
		/// <param name="owner">The view owning the managed lists</param>
		public ScrollListItemsManager(IContentView owner)
		{
			Owner = owner;
			_canInitiateDrag = false;
			_dragAdornerOpacity = 1.0;
			// -1 means no item has been pressed.
			_indexToSelect = -1;
			_showDragAdorner = true;
		}


		/// <summary>
		/// Register a listview for drag operation
		/// </summary>
		/// <param name="listView">The list view to be registed</param>
		public void RegisterList(ListView listView)
		{
			// No duplicate check. A list registered twice gets every handler twice and must be
			// unregistered twice.
			_registeredLists.Add(listView);

			listView.MouseEnter += new MouseEventHandler(ListView_MouseEnter);
			listView.Drop += OnScrollListDrop;

			listView.MouseMove += new MouseEventHandler(ListView_MouseMove);

			listView.DragOver += new System.Windows.DragEventHandler(ListView_DragOver);


			listView.DragLeave += new System.Windows.DragEventHandler(listView_DragLeave);
		}


		/// <summary>
		/// removes all event handlers from registered ListViews
		/// </summary>
		public void UnregisterAll()
		{
			// Lists stay in the collection. The ScrollViewer handlers of CurrentListView remain
			// until CurrentListView changes.
			foreach (ListView listView in _registeredLists)
			{
				listView.MouseEnter -= ListView_MouseEnter;
				listView.Drop -= OnScrollListDrop;
				listView.MouseMove -= ListView_MouseMove;
				listView.DragOver -= ListView_DragOver;

				listView.DragLeave -= listView_DragLeave;
			}			
		}

		/// <summary>
		/// Removes all event handlers from <paramref name="listView"/> list and removes it from _registeredLists list
		/// </summary>
		/// <param name="listView">The ListView to remove</param>
		public void Ungister(ListView listView)
		{
			// A new delegate still removes the handler, because delegates compare equal by target
			// and method.
			listView.MouseEnter -= new MouseEventHandler(ListView_MouseEnter);
			listView.Drop -= OnScrollListDrop;
			listView.MouseMove -= ListView_MouseMove;
			listView.DragOver -= ListView_DragOver;

			listView.DragLeave -= listView_DragLeave;

			_registeredLists.Remove(listView);
		}
		#endregion // public methods
		#endregion


		#region Public Properties



		#region public properties

		// True if the drag adorner should be created and displayed
		private bool _showDragAdorner;
		/// <summary>
		/// Gets or sets whether or not to show the drag adorner
		/// during a drag/drop operation.  Defaults to true.
		/// </summary>
		public bool ShowDragAdorner
		{
			get { return _showDragAdorner; }
			set
			{
				if (IsDragInProgress)
					throw new InvalidOperationException(
						"Cannot set the ShowDragAdorner property during a drag operation.");

				_showDragAdorner = value;
			}
		}

		

		// The ActiveList
		private ScrollList _currentScrollList;
		/// <summary>
		/// Gets or sets the ListView that contains draggable items.
		/// </summary>
		public ScrollList CurrentListView
		{
			get { return _currentScrollList; }
			set
			{
				if (IsDragInProgress)
					throw new InvalidOperationException(
						"Cannot set the ListView property during a drag operation.");

				// The old list's ScrollViewer is unhooked first; otherwise presses on it would
				// still reach this manager after switching.
				if (_currentScrollList != null && _currentScrollList.ScrollViewer != null)
				{
					_currentScrollList.ScrollViewer.PreviewMouseLeftButtonDown -=
						ListView_PreviewMouseLeftButtonDown;
					_currentScrollList.ScrollViewer.PreviewMouseLeftButtonUp -= ScrollViewer_PreviewMouseLeftButtonUp;

					_currentScrollList.ScrollViewer.PreviewMouseRightButtonUp -= ListView_PreviewMouseRightButtonUp;
				}
				// set the new value
				_currentScrollList = value;

				if (_currentScrollList != null)
				{
					// Forced on so DragOver and Drop are raised on this list.
					if (!_currentScrollList.AllowDrop)
					{
						_currentScrollList.AllowDrop = true;
					}

					// Preview events tunnel, so they are raised before the list's own handling of
					// the press. If the template has not yet created the ScrollViewer, no press
					// handlers are attached.
					if (_currentScrollList.ScrollViewer!=null)
					{
						_currentScrollList.ScrollViewer.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
						_currentScrollList.ScrollViewer.PreviewMouseLeftButtonUp += ScrollViewer_PreviewMouseLeftButtonUp;
						_currentScrollList.ScrollViewer.PreviewMouseRightButtonUp += ListView_PreviewMouseRightButtonUp;
					}					
				}

			}
		}

		// The panel in which the drag adorner should be displayed
		private Panel _dragArea;

		/// <summary>
		/// Gets or sets the panel in which the drag adorner should be displayed
		/// during a drag operation.  For best effect, this panel should be
		/// transparent except when you want to display the drag adorner.
		/// Defaults to null.
		/// </summary>
		public Panel DragArea
		{
			get { return _dragArea; }
			set
			{
				if (_dragArea != null)
				{
					_dragArea.DragOver -= DragArea_DragOver;
				}

				// set the new value
				_dragArea = value;

				if (_dragArea != null)
				{
					_dragArea.DragOver +=
						new System.Windows.DragEventHandler(DragArea_DragOver);
				}
			}
		}

		// The opacity of the drag adorner
		private double _dragAdornerOpacity;
		/// <summary>
		/// Gets or sets the opacity of the drag adorner.
		/// This property has no effect if ShowDragAdorner is false.
		/// Defaults to 1.0 (fully opaque.)
		/// </summary>
		public double DragAdornerOpacity
		{
			get { return _dragAdornerOpacity; }
			set
			{
				if (IsDragInProgress)
					throw new InvalidOperationException(
						"Cannot set the DragAdornerOpacity property during a drag operation.");

				if (value < 0.0 || value > 1.0)
					throw new ArgumentOutOfRangeException(
						"DragAdornerOpacity", value, "Must be between 0 and 1.");

				_dragAdornerOpacity = value;
			}
		}


		private double _dragItemOpacity = 0.3;

		/// <summary>
		/// Gets or sets the opacity of the dragged item while it is being dragged.
		/// Defaults to 0.3.
		/// </summary>
		public double DragItemOpacity
		{
			get { return _dragItemOpacity; }
			set
			{
				if (IsDragInProgress)
					throw new InvalidOperationException(
						"Cannot set the DragItemOpacity property during a drag operation.");

				if (value < 0.0 || value > 1.0)
					throw new ArgumentOutOfRangeException(
						"DragItemOpacity", value, "Must be between 0 and 1.");

				_dragItemOpacity = value;
			}
		}

		// True while a drag operation is in progress
		private bool _isDragInProgress;
		private bool _canInitiateDrag;

		



		private int _indexToSelect;
		private object _itemToSelect;
		private System.Windows.UIElement _oldMarkedBorder;
		private System.Windows.UIElement _newMarkedBorder;
		private ListViewItem _itemToDrag;
		private System.Windows.Point _ptMouseDown;
		private object _itemUnderDragCursor;
		private DragAdorner _dragAdorner;

		/// <summary>
		/// Gets a value indicating whether a drag/drop operation is currently in progress
		/// </summary>
		public bool IsDragInProgress
		{
			get { return _isDragInProgress; }
			private set { _isDragInProgress = value; }
		}

		/// <summary>
		/// Gets the item that was picked up for dragging
		/// </summary>
		public object DragedItem
		{
			get
			{
				// ItemsSource must be an IList containing _indexToSelect.
				if (CurrentListView == null)
					return null;

				if (_indexToSelect == -1)
					return null;

				var items = CurrentListView.ItemsSource as IList;
				return items[_indexToSelect];
			}
		}

		/// <summary>
		/// Gets the item which is currently dragged over
		/// </summary>
		public ListViewItem ActiveItem
		{
			get
			{
				// Looked up from the current mouse position each time it is read.
				return GetItemUnderMouse(CurrentListView);
			}
		}

		#endregion


		#endregion

		#region Events
		/// <summary>
		/// Event for right click (for Context Menus e.g.)
		/// </summary>
		public event RightMouseClickEventHandler ItemRightMouseClick;


		///<summary>
		///Event raised when the an item was right clicked. The event is raised BEFORE the actual right-click event.
		/// All handlers attached to ItemRightMouseClick get triggered with the actual item the user clicked on
		///</summary>
		///<param name="e"></param>
		protected virtual void OnItemRightMouseClick(RightMouseClickEventArgs e)
		{
			if (ItemRightMouseClick != null)
				ItemRightMouseClick(ActiveItem, e);
		}

		/// <summary>
		/// Event that fires when an Item in a LIstView was clicked
		/// </summary>
		public event EventHandler ItemClicked;
		///<summary>
		///Event raised when an item was clicked (Before the MouseMove event and therefore before the 'real' mouse click event)
		///</summary>
		///<param name="e"></param>
		protected virtual void OnItemClicked(EventArgs e)
		{
			if (ItemClicked != null)
				ItemClicked(ActiveItem, e);
		}

		/// <summary>
		/// Event for when an Item in any LIstView is dropped
		/// </summary>
		public event DropEventHandler ItemDroped;
		///<summary>
		///Event raised when an item id dropped into a cell
		///</summary>
		///<param name="e"></param>
		protected virtual void OnItemDroped(DropEventArgs e)
		{
			if (ItemDroped != null)
				ItemDroped(this, e);
		}


		/// <summary>
		/// Event that fires when an Item in *any* LIstView is dragged over a specific LIstView
		/// </summary>
		public event DragOverCellEventHandler DragOverCell;
		///<summary>
		///Event raised when an item is dragged over a cell.
		///</summary>
		///<param name="e"></param>
		protected virtual void OnDragOverCell(DragOverCellEventArgs e)
		{
			if (DragOverCell != null)
				DragOverCell(this, e);
		}

		/// <summary>
		/// Event that fires when an Item in a LIstView is dragged over another LIstView
		/// </summary>
		public event DragOverCellEventHandler ItemOver;
		///<summary>
		///Event raised when an item is dragged over another LIstView.
		///</summary>
		///<param name="e"></param>
		protected virtual void OnItemOver(DragOverCellEventArgs e)
		{
			if (ItemOver != null)
				ItemOver(this, e);
		}

		#endregion
		#endregion // Data

		#region Event handling methods

		private void listView_DragLeave(object sender, DragEventArgs e) {
			ScrollList scrollList = sender as ScrollList;
			// NewBorder becomes null, so handlers only remove the highlight on leaving.
			_oldMarkedBorder = _newMarkedBorder;
			_newMarkedBorder = null;

			// marking the unmarked
			DragOverCellEventArgs args = new DragOverCellEventArgs() { OldBorder = _oldMarkedBorder, NewBorder = _newMarkedBorder, Dest = scrollList, Source = CurrentListView, DragItem = _itemToSelect };
			OnDragOverCell(args);
		}

		/// <summary>
		/// Event indicates when the mouse enters the listview
		/// </summary>
		/// <param name="sender">The listview the mouse enters</param>
		/// <param name="e">Event args</param>
		private void ListView_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!_isDragInProgress)
				CurrentListView = (ScrollList)sender;
		}

		private void ScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the button cancels the pending drag, so a later move does not start one.
			_canInitiateDrag = false;
			_itemToDrag = null;
		}

		// Handler for PreviewMouseLeftButtonDown event on the ListView.
		private void ListView_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			if (IsMouseOverScrollbar)
			{
				_canInitiateDrag = false;
				return;
			}

			// Remember the location and index of the ListViewItem the user clicked on for later.
			int index = IndexUnderDragCursor;
			// A press outside every item never starts a drag.
			_canInitiateDrag = index > -1;

			if (_canInitiateDrag)
			{
				_ptMouseDown = MouseUtilities.GetMousePosition(DragArea);
				_indexToSelect = index;

				var list = CurrentListView.ItemsSource as IList;

				// An index taken from Items is used on ItemsSource. ItemsSource must be an IList
				// in the same order as Items.
				_itemToSelect = list[index];
				_itemToDrag = GetListViewItem(CurrentListView, index);

				// Raised on the press itself, before any drag starts.
				OnItemClicked(EventArgs.Empty);
			}
			else
			{
				// Reinitialize
				_ptMouseDown = new Point(-10000, -10000);
				_indexToSelect = -1;
			}
		}

		// Handler for PreviewMouseRightButtonUp event on the ListView.
		private void ListView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			//Remember the location and index of the UIElement the user clicked on for later.
			int index = IndexUnderDragCursor;
			if (index > -1)
			{
				var list = CurrentListView.ItemsSource as IList;
				_itemToSelect = list[index];

				RightMouseClickEventArgs args = new RightMouseClickEventArgs()
				{
					Source = CurrentListView,
					ClickedItem = _itemToSelect

				};
				OnItemRightMouseClick(args);
			}
		}

		/// <summary>
		/// Starts a drag operation once the cursor has left the drag threshold
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListView_MouseMove(Object sender, MouseEventArgs e)
		{
			if (!CanStartDragOperation)
				return;

			_currentScrollList.SelectedIndex = _indexToSelect;

			// A null SelectedItem means the stored index no longer matches an item, so the drag is
			// abandoned.
			if (_currentScrollList.SelectedItem == null)
				return;

			var item = GetListViewItem(CurrentListView, _currentScrollList.SelectedIndex);
			// If the items were regenerated since the press, the item found now is not the one
			// pressed, and no drag starts.
			if (item == null || !Object.ReferenceEquals(item, _itemToDrag))
				return;

			// The adorner is built before InitializeDragOperation dims the original item.
			AdornerLayer layer = ShowDragAdornerResolved ? InitializeAdornerLayer(_itemToDrag) : null;

			// DragDrop.DoDragDrop blocks until the drop or cancel, so FinishDragOperation runs
			// only after every DragOver and Drop handler has finished.
			InitializeDragOperation(_itemToDrag);
			PerformDragOperation();
			FinishDragOperation(_itemToDrag, layer);
		}

		private void DragArea_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// Only drags started by this manager move the adorner.
				if (!_isDragInProgress)
					return;

				// If the drag adorner exists, ensure it is located in the right place
				// in case the ItemsControl has been scrolled or resized.
				UpdateDragAdornerLocation();

				// Update the item which is known to be currently under the drag cursor.
				int index = IndexUnderDragCursor;
				ItemUnderDragCursor = index < 0 ? null : CurrentListView.Items[index];
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// When the drag passes over a different cell we select the
		/// cell below it
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListView_DragOver(object sender, DragEventArgs e)
		{
			ScrollList scrollList = sender as ScrollList;
			var items = CurrentListView.ItemsSource as IList;

			_oldMarkedBorder = _newMarkedBorder;
			// Old and new border let handlers unmark one and mark the other. This is raised on
			// every DragOver, even when the border has not changed.
			_newMarkedBorder = GetBorderUnderMouse(sender as ScrollList);
			DragOverCellEventArgs args = new DragOverCellEventArgs();
			{
				args.OldBorder = _oldMarkedBorder;
				args.NewBorder = _newMarkedBorder;
				args.Dest = scrollList;
				args.Source = CurrentListView;
				args.DragItem = _itemToSelect;
			};

			OnDragOverCell(args);
		}

		#endregion // Event handling methods

		#region Private Helpers

		//this method returns the ListViewItem if a valid one 
		//at that index is available, otherwise this method
		//returns null
		private ListViewItem GetListViewItem(ScrollList list, int index)
		{
			// Out-of-range indexes give null. With 3 items, index 3 fails because 3 < 3 + 1.
			if (list.Items.Count < index + 1 || index < 0) return null;

			return list.Items[index];
		}

		//this method returns the index of a valid ListViewItem
		//which resides beneath the mouse render position, otherwise
		//returns -1
		private int GetItemUnderMouseIndex(ScrollList scrollList)
		{
			for (int i = 0; i < scrollList.Items.Count; ++i)
			{
				ListViewItem item = GetListViewItem(scrollList, i);
				if (MouseUtilities.IsMouseOver(item))
				{
					return i;
				}
			}

			return -1;
		}

		//this method returns the ListViewItem if a valid one 
		//at that point is available, otherwise this method
		//returns null
		private ListViewItem GetItemUnderMouse(ScrollList scrollList)
		{
			for (int i = 0; i < scrollList.Items.Count; ++i)
			{
				ListViewItem item = GetListViewItem(scrollList, i);
				if (MouseUtilities.IsMouseOver(item))
				{
					return item;
				}
			}

			return null;
		}

		//this method returns the UIElement if a valid one
		//at that point is available, otherwise this method
		//returns null
		private UIElement GetBorderUnderMouse(ScrollList scrollList)
		{
			// A list without Borders never reports a border.
			if (scrollList.Borders != null)
			{
				for (int i = 0; i < scrollList.Borders.Count; ++i)
				{
					UIElement border = scrollList.Borders[i];
					if (MouseUtilities.IsMouseOver(border))
					{
						return border;
					}
				}
			}

			return null;
		}

		// This method initializes the start of a drag operation.
		private void InitializeDragOperation(ListViewItem itemToDrag)
		{
			IsDragInProgress = true;
			_canInitiateDrag = false;

			ScrollListItemDragState.SetIsBeingDragged(itemToDrag, true);
			itemToDrag.Opacity = DragItemOpacity;
		}
		// This method initializes the drag adorner.
		private AdornerLayer InitializeAdornerLayer(ListViewItem itemToDrag)
		{
			// A copy feeds the VisualBrush, so the adorner is not dimmed when the original gets
			// DragItemOpacity.
			ListViewItem activeItem = new ListViewItem();
			activeItem.ContentTemplate = itemToDrag.ContentTemplate;
			activeItem.Content = itemToDrag.Content;
			activeItem.RenderSize = itemToDrag.RenderSize;
			activeItem.Template = itemToDrag.Template;
			VisualBrush brush = new VisualBrush(activeItem);
			// Create the drag adorner and initialize it to show the ListViewItem.
			_dragAdorner = new DragAdorner(DragArea, itemToDrag.DesiredSize, brush);
			_dragAdorner.Opacity = DragAdornerOpacity;
			// GetAdornerLayer returns null when DragArea has no adorner layer above it, and the
			// Add below then throws. DragArea must be set before a drag that shows an adorner.
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(DragArea);
			layer.Add(_dragAdorner);
			return layer;
		}

		// This method initiates the actual DragDrop operation.
		private void  PerformDragOperation() {

			try {
				object data = _currentScrollList.SelectedItem;

				// Every effect is offered; ItemDroped handlers decide what happens to the data.
				DragDropEffects dragDropEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;

				DragDropEffects de = DragDrop.DoDragDrop(_currentScrollList, data, dragDropEffects);
				// The dropped item is re-selected whenever the drop was accepted, since the drop
				// may have changed the selection.
				if (de != DragDropEffects.None) {
					_currentScrollList.SelectedItem = data;
				}
			}
			catch {
			}
		}


		// Updates the location of the drag adorner.
		private void UpdateDragAdornerLocation()
		{
			if (_dragAdorner != null)
			{
				try
				{
					Point ptCursor = MouseUtilities.GetMousePosition(DragArea);
					ListViewItem itemBeingDragged = GetListViewItem(CurrentListView, _indexToSelect);
					Point ptItem = (itemBeingDragged).TranslatePoint(new Point(0, 0), _dragArea);
					// The adorner follows the item's own position plus the cursor's travel since
					// the press. An item at (10,50), a press at (30,60) and a cursor at (40,90)
					// give Left 20, Top 80.
					double Top = ptItem.Y + ptCursor.Y - _ptMouseDown.Y;
					double Left = ptItem.X + ptCursor.X - _ptMouseDown.X;

					_dragAdorner.SetOffsets(Left, Top);
				}
				catch (Exception)
				{

				}
			}
		}

		// This method marks the end of a drag/drop operation.
		private void FinishDragOperation(ListViewItem draggedItem, AdornerLayer adornerLayer)
		{
			ScrollListItemDragState.SetIsBeingDragged(draggedItem, false);
			// Opacity returns to 1.0, not to any value set before the drag.
			draggedItem.Opacity = 1.0;

			// Cleared here so the settings that throw during a drag can be changed again.
			IsDragInProgress = false;

			if (ItemUnderDragCursor != null)
			{
				ItemUnderDragCursor = null;
			}

			// Remove the drag adorner from the adorner layer.
			if (adornerLayer != null)
			{
				// The adorner exists only when a layer was passed in.
				adornerLayer.Remove(_dragAdorner);
				_dragAdorner = null;
			}
		}

		private void OnScrollListDrop(object sender, DragEventArgs e)
		{
			// Dropping on a list with no ItemsSource gives it an empty List, so ItemDroped
			// handlers can add to it.
			ScrollList scrollList = sender as ScrollList;

			if (scrollList.ItemsSource == null)
				scrollList.ItemsSource = new List<object>();

			var items = CurrentListView.ItemsSource as IList;

			DropEventArgs args = new DropEventArgs()
			{
				Dest = sender as ScrollList,
				Source = CurrentListView,
				Index = GetItemUnderMouseIndex(scrollList),
				DragItem = _itemToSelect
			};
			OnItemDroped(args);
			// Sent after ItemDroped so handlers can clear the last highlighted border.
			DragOverCellEventArgs btmArgs = new DragOverCellEventArgs()
			{
				OldBorder = _newMarkedBorder,
				NewBorder = null, // we leave the scrollList so there is no new border
				Dest = null, // we leave the scrollList so there is no destination list
				Source = null, // we leave the scrollList so there is no source list
				DragItem = null // we leave the scrollList so there is no dragItem anymore
			};

			_oldMarkedBorder = null;
			_newMarkedBorder = null;

			OnDragOverCell(btmArgs);
		}
		#endregion
	}
}

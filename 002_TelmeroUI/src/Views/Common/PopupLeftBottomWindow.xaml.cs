/*
 * A modal two-level chooser driven by an IDataProvider. LoadData fills the left list with the
 * provider's menu items. Selecting a left item loads its right collection into the right list, and
 * selecting a right item shows the provider's details as text and, optionally, as a UI element on
 * the canvas. Setting SelectedObject finds a matching ActionEx across all right collections and
 * selects it in both lists. Leave/close, remove and confirm each report to the provider and then
 * close the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telmero.Wrappers;
using ContentModel;
using Telmero.Game;
using Telmero.Storage;
using Telmero.UI.Controls;
using Telmero.UI.Views.Calendar;

namespace Telmero.UI.Views.Common
{
	public partial class PopupLeftBottomWindow : Window, IPopupWindow
	{
		private IDataProvider _dataProvider;
		private UIElement _uiElement;
		private object _selectedObject;

		public PopupLeftBottomWindow()
		{
			InitializeComponent();
			leftListBox.Items.Clear();
			rightListBox.Items.Clear();
		}

		#region IPopupWindow members impl.

		public object SelectedObject
		{
			get { return _selectedObject; }
			set
			{
				_selectedObject = value;
				if (_selectedObject != null)
					MarkSelectedItem();
			}
		}

		public ImageSource OrbOnImageSource
		{
			get { return _orbImage.PressedImageSource; }
			set
			{
				_orbImage.PressedImageSource = value;
			}
		}

		public ImageSource OrbHoverImageSource
		{
			get { return _orbImage.HoverImageSource; }
			set
			{
				_orbImage.HoverImageSource = value;
			}
		}

		public ImageSource OrbOffImageSource
		{
			get { return _orbImage.DefaultImageSource; }
			set
			{
				_orbImage.DefaultImageSource = value;
			}
		}

		public Point ButtonPosition
		{
			get
			{
				return new Point(Canvas.GetLeft(closeButton), Canvas.GetTop(closeButton));
			}
		}

		public void LoadData(IDataProvider dataProvider)
		{
			_dataProvider = dataProvider;

			if (dataProvider != null)
			{
				var data = dataProvider.MenuItems;
				leftListBox.DisplayMemberPath = dataProvider.MenuDisplayMemberPath;
				rightListBox.DisplayMemberPath = dataProvider.RightDisplayMemberPath;
				leftListBox.ItemsSource = data;
			}

			MarkSelectedItem();
		}

		public void Show(double left, double top)
		{
			// Places the window so the close button sits at the given point, shifted a further 20
			// to the left. For example, left=500 with the button at X=30 gives Left=450.
			this.Left = left - ButtonPosition.X - 20;
			this.Top = top - ButtonPosition.Y;
			this.WindowStartupLocation = WindowStartupLocation.Manual;
			this.Owner = Application.Current.MainWindow;
			this.ShowDialog();
		}

        public void SetDescription(object pheme)
        {
            // A null argument falls back to the current right-list selection. LoadData must have
            // set _dataProvider first, or this dereferences null.
            detailsTextBlock.Text = _dataProvider.GetDescription(pheme ?? rightListBox.SelectedItem);
        }

        public void SetDescription(string description)
        {
            if (String.IsNullOrEmpty(description))
                return;
        }
		#endregion

		/// <summary>
		/// Scans every menu item's right collection for the first ActionEx that
		/// ActionHelper.IsEqual matches with _selectedObject, selects it in both lists, and stops.
		/// When no match is found, nothing changes. Without a provider or a selection, the first
		/// left item is selected instead.
		/// </summary>
		private void MarkSelectedItem()
		{
			if (_dataProvider != null && _selectedObject != null)
			{
				object selectedObject;

				foreach (var obj in _dataProvider.MenuItems)
				{
					selectedObject = null;
					// The cast to IList lets IndexOf find the position. The provider must return
					// an IList here, or rcol is null and the inner loop throws.
					IList rcol = _dataProvider.GetRightCollection(obj) as IList;

					foreach (var rObj in rcol)
					{
						if (rObj is ActionEx && _selectedObject is ActionEx && ActionHelper.IsEqual((ActionEx) rObj, (ActionEx) _selectedObject))
							selectedObject = rObj;
						
                        if (selectedObject != null)
                        {
                            // Setting the left value raises leftListBox_SelectionChanged, which
                            // loads this item's collection into the right list. That has to happen
                            // before SelectedIndex is applied.
                            leftListBox.SelectedValue = obj;
                            rightListBox.SelectedIndex = rcol.IndexOf(selectedObject);
                            return;
                        }
                    }
				}
			}
			else
				leftListBox.SelectedIndex = 0;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void scrollRightList_Click(object sender, RoutedEventArgs e)
		{
			if (sender == scrollDownRightList)
				rightListBox.ScrollDown();
			else if (sender == scrollUpRightList)
				rightListBox.ScrollUp();
		}

		private void OnButton_Click(object sender, RoutedEventArgs e)
		{
			// Leave and close both report OnLeaveAsIs before closing.
			if (sender == leaveButton || sender == closeButton)
			{
				if (_dataProvider != null)
					_dataProvider.OnLeaveAsIs();
				Close();
			}
			else if (sender == confirmButton)
				Confirm();
			else if (sender == removeActionButton)
			{
				if (_dataProvider != null)
					_dataProvider.OnRemoveClick(rightListBox.SelectedValue);
				Close();
			}
		}

		private void Confirm()
		{
			if (_dataProvider != null)
				_dataProvider.OnConfirmClick(rightListBox.SelectedValue);
			Close();
		}

		private void leftListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first newly selected item counts. When nothing is added, the right list
			// gets a null ItemsSource and empties.
			object leftItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
			ICollection rightCollection = null;
			if (_dataProvider != null && leftItem != null)
				rightCollection = _dataProvider.GetRightCollection(leftItem);

			rightListBox.ItemsSource = rightCollection;
		}

		private void rightListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool noValueSelected = rightListBox.SelectedValue == null;
			if (confirmButton != null)
			{
				// Confirming, by button or by orb, is possible only while the right list has a
				// selection.
				confirmButton.IsEnabled = !noValueSelected;
				_orbImage.IsEnabled = !noValueSelected;
			}
			if (noValueSelected)
			{
				detailsTextBlock.Text = "";
				return;
			}

		    if (_dataProvider != null)
		    {
		        var details = _dataProvider.GetDetails(rightListBox.SelectedValue);
		        // Any element added for an earlier selection is removed first, so at most one
		        // details element sits on the canvas.
		        if (_uiElement != null)
		        {
		            _canvas.Children.Remove(_uiElement);
		            _uiElement = null;
		        }
		        if (details.UIElement != null)
		        {
		            detailsTextBlock.Text = string.Empty;
		            _uiElement = details.UIElement;
		            // The provider's element is placed at the fixed canvas position (-10, 285).
		            Canvas.SetLeft(_uiElement, -10);
		            Canvas.SetTop(_uiElement, 285);
		            _canvas.Children.Add(_uiElement);
		            if (_uiElement is IPhemesControl)
		            {
		                ((IPhemesControl) _uiElement).HostWindow = this;
		            }
		        }
		        // The description is written even when an element was added, replacing the empty
		        // text set above.
		        detailsTextBlock.Text = details.Description;
		    }
		}

		private void rightListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click confirms only while the confirm button is enabled, that is, while a
			// right item is selected.
			if (confirmButton != null && confirmButton.IsEnabled)
				OnButton_Click(confirmButton, null);
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				this.Close();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only Alt+F4 is blocked. Escape still closes the window through Window_KeyDown,
			// without calling OnLeaveAsIs.
			if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
				e.Cancel = true;
		}

		private void _orbImage_Click(object sender, RoutedEventArgs e)
		{
			Confirm();
		}

		private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (e.Source is ListBoxItem)
			{
				var item = (ListBoxItem) e.Source;
				// 3600000 ms keeps the tooltip visible for up to an hour.
				ToolTipService.SetShowDuration(item, 3600000);
				// The item's content must be a PersistEntity, or the as-cast yields null and
				// reading GameDisplayName throws.
				item.ToolTip = (item.Content as PersistEntity).GameDisplayName;
				detailsTextBlock.Text = _dataProvider.GetDescription(item.Content);
			}
		}

		private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
		{
			if (e.Source is ListBoxItem)
			{
				// Once the tooltip closes, the text returns to the description of the current
				// right-list selection.
				detailsTextBlock.Text = _dataProvider.GetDescription(rightListBox.SelectedItem);
			}
		}
	}
}

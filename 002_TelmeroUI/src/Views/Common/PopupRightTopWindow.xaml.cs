/*
 * Shows a two-level picker: the left list holds the provider's menu items, and choosing one fills
 * the right list with that item's collection. LoadData must be called before Show, because Show
 * blocks in ShowDialog and most handlers do nothing while no provider is set. Setting
 * SelectedObject searches every right collection for an ActionEx equal to it and selects both
 * lists to match. Selecting a right item enables confirm and the orb and shows its description or
 * a hosted UI element. Confirm, remove and leave each report to the provider and then close the
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telmero.Wrappers;
using Common;

namespace Telmero.UI.Views.Common
{
	/// <summary>
	/// Interaction logic for PopupRightTopWindow.xaml
	/// </summary>
	public partial class PopupRightTopWindow : Window, IPopupWindow
	{
        private IDataProvider _dataProvider; 
		
		/// <summary>
		/// Holds the provider-supplied element currently placed on _canvas, so the next right-list
		/// selection can remove it before adding another.
		/// </summary>
		private UIElement _uiElement = null;
		
		public PopupRightTopWindow()
		{
			
			InitializeComponent();
			
			// Any items declared in markup are dropped, since WPF refuses to take an ItemsSource
			// while Items still holds entries.
			leftListBox.Items.Clear();
			rightListBox.Items.Clear();
		}

		private object _selectedObject;

		public object SelectedObject
		{
			get { return _selectedObject; }
			set
			{
				// A null value is stored but leaves the current list selections unchanged.
				_selectedObject = value;
				if(_selectedObject!= null)
				{
					MarkSelectedItem();
				}
			}
		}

		public ImageSource OrbOnImageSource
		{
			get { return _orbImage.PressedImageSource; }
			set { _orbImage.PressedImageSource = value; }
		}

		public ImageSource OrbHoverImageSource
		{
			get { return _orbImage.HoverImageSource; }
			set { _orbImage.HoverImageSource = value; }
		}

		public ImageSource OrbOffImageSource
		{
			get { return _orbImage.DefaultImageSource;  }
			set { _orbImage.DefaultImageSource = value; }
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
				ICollection leftCollection = dataProvider.MenuItems;

				leftListBox.DisplayMemberPath = dataProvider.MenuDisplayMemberPath;
				rightListBox.DisplayMemberPath = dataProvider.RightDisplayMemberPath;
				leftListBox.ItemsSource = leftCollection;
			}
			// Runs even with a null provider, in which case MarkSelectedItem falls back to
			// selecting the first left entry.
			MarkSelectedItem();
		}

		public void Show(double left, double top)
		{
			// Offsets the window by the close button's canvas position so that button lands on the
			// given point; for example, left 500 with the button at X 460 puts the window at 40.
			Left = left - ButtonPosition.X;
			Top = top - ButtonPosition.Y;
			WindowStartupLocation = WindowStartupLocation.Manual;
			Owner = Application.Current.MainWindow;
			
			ShowDialog();
		}

		public void SetDescription(object pheme)
		{
			
			// A null argument falls back to the right list's current selection.
			detailsTextBlock.Text = _dataProvider.GetDescription(pheme??rightListBox.SelectedItem);
		}

		private void MarkSelectedItem()
		{
			if (_dataProvider != null && _selectedObject != null)
			{
				foreach (object leftItem in _dataProvider.MenuItems)
				{
					// The result is cast to IList because the matching item's index is needed to
					// select it in the right list.
					IList rightCollection = _dataProvider.GetRightCollection(leftItem) as IList;
					foreach (var rightItem in rightCollection)
					{
						if (rightItem is ActionEx && _selectedObject is ActionEx && ActionHelper.IsEqual((ActionEx)rightItem, (ActionEx)_selectedObject))
						{
							// Setting the left selection raises leftListBox_SelectionChanged,
							// which swaps the right list's ItemsSource, so the index set next
							// applies to the new collection.
							leftListBox.SelectedValue = leftItem;
							rightListBox.SelectedIndex = rightCollection.IndexOf(rightItem);
							// Stops at the first match, so later equal actions are never selected.
							return;
						}
					}
				}
			}
			else
			{
				// Without a provider or a target, the first left entry is selected, which in turn
				// loads its right collection.
				leftListBox.SelectedIndex = 0;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void scrollRightList_Click(object sender, RoutedEventArgs e)
		{
			if (sender == scrollDownRightList)
			{
				rightListBox.ScrollDown();
			}
			else if (sender == scrollUpRightList)
			{
				rightListBox.ScrollUp();
			}
		}

		private void OnButton_Click(object sender, RoutedEventArgs e)
		{
			if (sender == leaveButton || sender == closeButton)
			{
                if (_dataProvider != null)
                {
                    _dataProvider.OnLeaveAsIs();
                }
				Close();
			}
			else if (sender == confirmButton)
			{
                Confirm();
			}
			else if (sender == removeActionButton)
			{
                if (_dataProvider != null)
                {
                    _dataProvider.OnRemoveClick(this.rightListBox.SelectedValue);   
                }
			    Close();
			}
		}

	    private void Confirm()
	    {
            if (_dataProvider != null)
            {
                _dataProvider.OnConfirmClick(this.rightListBox.SelectedValue);
            }
            Close();
	    }

		private void leftListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first added item is used; with none, the right list is emptied.
			object leftItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
			ICollection collection = null;
            if (_dataProvider != null && leftItem != null)
            {
                collection = _dataProvider.GetRightCollection(leftItem);
            }
		   	
			
			rightListBox.ItemsSource = collection;

		}

		private void rightListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool noSelectedItem = rightListBox.SelectedValue == null;
			
            // The button may still be null if this fires while the markup is loading.
            if (confirmButton != null)
			{
				confirmButton.IsEnabled = !noSelectedItem;
				_orbImage.IsEnabled = !noSelectedItem;
			}
			if (noSelectedItem)
			{
				detailsTextBlock.Text = "";
			}
            else if(_dataProvider != null)
            {
                ObjectDescriptor details = _dataProvider.GetDetails(this.rightListBox.SelectedValue);
                // The previous hosted element is removed first, so at most one sits on the canvas.
                if(_uiElement != null)
                {
                    _canvas.Children.Remove(_uiElement);    
                    _uiElement = null;
                }

                if (details.UIElement != null)
                {
                    detailsTextBlock.Text = string.Empty;

                    _uiElement = details.UIElement;
                        
                    Canvas.SetLeft(_uiElement, 462);
                    Canvas.SetTop(_uiElement, 285);
                    
                    _canvas.Children.Add(_uiElement);
                    if (_uiElement is Views.Calendar.IPhemesControl)
                    {
                        ((Views.Calendar.IPhemesControl)_uiElement).HostWindow = this;
                    }
                }
                // The description is written even when a UI element was added, replacing the empty
                // text set above.
                detailsTextBlock.Text = details.Description;
            }
		}

	    private void rightListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
	    {
            if(confirmButton != null && confirmButton.IsEnabled)
            {
                // A double-click confirms only when a right item is selected, because the confirm
                // button is enabled only then.
                OnButton_Click(confirmButton, null);
            }
        }

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// if f4 and alt-button are pressed together then cancel closing 
			if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
			{
				// Alt+F4 is blocked, while Escape and the buttons still close the window through
				// Close.
				e.Cancel = true;
			}
		}

		private void _orbImage_Click(object sender, RoutedEventArgs e)
		{
			Confirm();
		}

		private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			
			if (e.Source is ListBoxItem)
			{
				ListBoxItem item = (ListBoxItem)e.Source;
				// Keeps the tooltip open for up to an hour (3,600,000 ms).
				ToolTipService.SetShowDuration(item, 1000 * 3600);
				// Assumes each hovered item's content is a PersistEntity; its description
				// temporarily replaces the details text.
				item.ToolTip = ((ContentModel.PersistEntity)item.Content).GameDisplayName;
				detailsTextBlock.Text = _dataProvider.GetDescription(item.Content);
			}
		}

		private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
		{
			if (e.Source is ListBoxItem)
			{
				// Restores the description of the right list's selection once the tooltip closes.
				detailsTextBlock.Text = _dataProvider.GetDescription(rightListBox.SelectedItem);
			}
		}
	}
}

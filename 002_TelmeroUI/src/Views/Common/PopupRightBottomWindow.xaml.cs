/*
 * A modal two-level picker. LoadData fills the left list with categories from an IDataProvider,
 * picking a category loads that category's collection into the right list, and picking a right
 * item shows its details. The confirm, remove and leave buttons pass the right list's selected
 * value to the provider's OnConfirmClick, OnRemoveClick or OnLeaveAsIs and then close the window.
 * SelectedObject pre-selects a matching ActionEx only once both the provider and the object are
 * present, so it can be set before or after LoadData. Show places the window so the close button
 * sits at the given point and blocks until the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using Telmero.Wrappers;
using Telmero.UI.Views.Calendar;
using Telmero.UI.Controls;
using Telmero.Scheduler;


namespace Telmero.UI.Views.Common
{
    public partial class PopupRightBottomWindow : Window, IPopupWindow
    {
        /// <summary>
        /// Supplies the menu data and receives the user's choice; while null, the lists stay empty
        /// and the buttons only close the window.
        /// </summary>
        private IDataProvider _dataProvider;
        /// <summary>
        /// The details element currently on _canvas, kept so it can be removed before the next
        /// item's element is added.
        /// </summary>
        private UIElement _uiElement;
        private object _selectedObject;

        public PopupRightBottomWindow()
        {
            InitializeComponent();
            // WPF refuses an ItemsSource while the Items collection holds entries, so any items
            // declared in markup are cleared before LoadData assigns a source.
            leftListBox.Items.Clear();
            rightListBox.Items.Clear();
        }


        #region IPopupWindow Members

        public object SelectedObject
        {
            set
            {
                _selectedObject = value;
                // Setting null leaves the current list selection untouched.
                if (_selectedObject != null)
                    MarkSelectedItem();
            }

            get
            {
                return _selectedObject;
            }
        }


        public ImageSource OrbOnImageSource
        {
            get
            {
                return _orbImage.PressedImageSource;
            }
            set
            {
                _orbImage.PressedImageSource = value;
            }
        }

        public ImageSource OrbHoverImageSource
        {
            get
            {
                return _orbImage.HoverImageSource;
            }
            set
            {
                _orbImage.HoverImageSource = value;
            }
        }

        public ImageSource OrbOffImageSource
        {
            get
            {
                return _orbImage.DefaultImageSource;
            }
            set
            {
                _orbImage.DefaultImageSource = value;
            }
        }

        /// <summary>
        /// The close button's offsets on the window canvas, which Show subtracts from the requested
        /// point.
        /// </summary>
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
            if(dataProvider != null)
            {
                ICollection collection = dataProvider.MenuItems;
                leftListBox.DisplayMemberPath = dataProvider.MenuDisplayMemberPath;
                rightListBox.DisplayMemberPath = dataProvider.RightDisplayMemberPath;
                leftListBox.ItemsSource = collection;
            }
            // Runs even without a provider; in that case the fallback branch selects the first
            // category.
            MarkSelectedItem();
        }

        public void Show(double left, double top)
        {
            // If the close button sits at (400, 10) and the caller passes (900, 300), the window
            // goes to Left 500 and Top 290, so the close button lands near the requested point.
            Left = left - ButtonPosition.X;
            Top = top - ButtonPosition.Y;
            // Without Manual, WPF would ignore Left and Top and position the window itself.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Owner = Application.Current.MainWindow;
            ShowDialog();
        }

        public void SetDescription(object pheme)
        {
            // A null argument falls back to the right list's selection; this needs LoadData to
            // have set a provider first.
            detailsTextBlock.Text = _dataProvider.GetDescription(pheme ?? rightListBox.SelectedItem);
        }

        #endregion


        /// <summary>
        /// Marks items in the ListBox specified by _selectedObject
        /// </summary>
        private void MarkSelectedItem()
        {
            if (_dataProvider != null && _selectedObject != null)
            {
                // Searches every category's right collection and stops at the first ActionEx that
                // ActionHelper.IsEqual matches; if nothing matches, neither list changes.
                foreach (var category in _dataProvider.MenuItems)
                {
                    IList items = _dataProvider.GetRightCollection(category) as IList;
                    foreach (object item in items)
                    {
                        if ((item is ActionEx && _selectedObject is ActionEx) &&
                            ActionHelper.IsEqual((ActionEx)item, (ActionEx)_selectedObject))
                        {
                            // Selecting the category raises leftListBox_SelectionChanged, which
                            // swaps the right list's source to this category's collection; only
                            // after that does the index set next point into the right list.
                            leftListBox.SelectedValue = category;
                            rightListBox.SelectedIndex = items.IndexOf(item);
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
            // Both scroll buttons share this handler, and the sender picks the direction.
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
            // Leaving and closing both report OnLeaveAsIs; removal reports the selected value, and
            // either way the window then closes.
            if (sender == leaveButton || sender == closeButton)
            {
                if (_dataProvider != null)
                    _dataProvider.OnLeaveAsIs();
                Close();
            }
            else if (sender == confirmButton)
            {
                Confirm();
            }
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
            // A deselection adds no items, so the value is null and the right list is cleared.
            object leftListValue = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            ICollection rightList = null;
            if (_dataProvider != null && leftListValue != null)
                rightList = _dataProvider.GetRightCollection(leftListValue);
            rightListBox.ItemsSource = rightList;
        }

        private void rightListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no right-hand selection, the confirm button and the orb are both disabled. The
            // null check covers the handler running before confirmButton is assigned.
            bool disable = rightListBox.SelectedValue == null;
            if(confirmButton != null)
            {
                confirmButton.IsEnabled = !disable;
                _orbImage.IsEnabled = !disable;
            }

            if (disable)
            {
                detailsTextBlock.Text = "";
                return;
            }
            if (_dataProvider != null)
            {
                ObjectDescriptor descriptor = _dataProvider.GetDetails(rightListBox.SelectedValue);
                // The previous item's element is removed first, so at most one details element
                // sits on the canvas.
                if (_uiElement != null)
                {
                    _canvas.Children.Remove(_uiElement);
                    _uiElement = null;
                }
                // GetDetails must return a descriptor, because its members are read without a null
                // check.
                if (descriptor.UIElement != null)
                {
                    detailsTextBlock.Text = string.Empty;
                    _uiElement = descriptor.UIElement;
                    // The element is placed at fixed canvas coordinates.
                    Canvas.SetLeft(_uiElement, 462);
                    Canvas.SetTop(_uiElement, 285);
                    _canvas.Children.Add(_uiElement);
                    if (_uiElement is IPhemesControl)
                    {
                        (_uiElement as IPhemesControl).HostWindow = this;
                    }
                }
                // The description is shown whether or not the item supplied an element.
                detailsTextBlock.Text = descriptor.Description;
            }
        }

        private void rightListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click counts as a confirm only while confirm is enabled, meaning an item is
            // selected; the null event args are never read.
            if (confirmButton != null && confirmButton.IsEnabled)
                OnButton_Click(confirmButton, null);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Unlike the leave button, Escape closes the window without calling OnLeaveAsIs.
                Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The keyboard state is read at the moment of closing. Alt+F4 is refused, while Close
            // calls from code go through unless those keys happen to be held.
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
                ListBoxItem item = (ListBoxItem)e.Source;
                ToolTipService.SetShowDuration(item, 1 * 1000 * 60 * 60);//one hour
                // Assumes every list item is a PersistEntity; any other content makes the cast
                // throw.
                item.ToolTip = ((ContentModel.PersistEntity)(item.Content)).GameDisplayName;
                // While the tooltip is open, the text block describes the hovered item, and
                // On_ToolTipClosing restores the selected item's description.
                detailsTextBlock.Text = _dataProvider.GetDescription(item.Content);
            }
        }

        private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            if (e.Source is ListBoxItem)
                detailsTextBlock.Text = _dataProvider.GetDescription(rightListBox.SelectedItem);
        }
    }
}

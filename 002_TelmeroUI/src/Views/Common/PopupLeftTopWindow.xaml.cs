/*
 * A modal two-list picker. The left list shows the menu items of an IDataProvider, and choosing
 * one fills the right list with that item's collection. The chosen right entry is described below
 * the lists and passed to the provider as a confirm, remove or leave-as-is callback before the
 * window closes. LoadData sets the provider; SelectedObject pre-selects a matching ActionEx by
 * searching every menu item's collection. Detail controls supplied by the provider are placed on
 * the canvas and given this window as their host, so they can update the description text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telmero.UI.Views.Calendar;
using ContentModel;
using Telmero.Wrappers;

namespace Telmero.UI.Views.Common
{
    /// <summary>
    /// Interaction logic for PopupLeftTopWindow.xaml
    /// </summary>
    public partial class PopupLeftTopWindow : Window, IPopupWindow
    {
        /// <summary>
        /// May be null, in which case the buttons still close the window but no callbacks run.
        /// </summary>
        IDataProvider _dataProvider;

        #region IPopupWindow Members

        public PopupLeftTopWindow()
        {
            InitializeComponent();

            // Items must be empty before ItemsSource is assigned, because WPF throws when both are
            // used.
            leftListBox.Items.Clear();
            rightListBox.Items.Clear();
        }
        
        public void LoadData(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;

            if (dataProvider != null)
            {
                var menuItems= dataProvider.MenuItems;

                leftListBox.DisplayMemberPath = dataProvider.MenuDisplayMemberPath;
                rightListBox.DisplayMemberPath = dataProvider.RightDisplayMemberPath;
                leftListBox.ItemsSource = menuItems;
            }

            // Runs after the left ItemsSource is set, so the saved selection, or otherwise the
            // first menu item, can be selected.
            MarkSelectedItem();
        }

        object _selectedObject;

        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                // A null value leaves the lists' current selection unchanged.
                _selectedObject = value;

                if (_selectedObject != null)
                    MarkSelectedItem();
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
            get { return _orbImage.DefaultImageSource; }
            set { _orbImage.DefaultImageSource = value; }
        }

        public void Show(double left, double top)
        {
            // The close button's canvas coordinates are subtracted, plus 20 px horizontally, so
            // the given point lines up with that button. For example, left 500, top 200 and a
            // button at (300, 10) give Left 180, Top 190.
            this.Left = left - this.ButtonPosition.X - 20;
            this.Top = top - this.ButtonPosition.Y;
            // Manual placement keeps WPF from overriding the computed Left and Top.
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            this.Owner = Application.Current.MainWindow;
            this.ShowDialog();
        }

        public Point ButtonPosition
        {
            get
            {
                // Canvas.GetLeft and GetTop return NaN unless closeButton has Canvas.Left and
                // Canvas.Top set.
                return new Point(Canvas.GetLeft(this.closeButton), Canvas.GetTop(this.closeButton));
            }
        }

        public void SetDescription(object pheme)
        {
            // Hosted controls pass null to fall back to the right list's current selection; a
            // provider must already be loaded.
            this.detailsTextBlock.Text = _dataProvider.GetDescription(pheme ?? this.rightListBox.SelectedItem);
        }

        /// <summary>
        /// Selects, in both lists, the first right-hand ActionEx that ActionHelper.IsEqual matches
        /// with the selected object, and stops there. If nothing matches, the selection stays
        /// unchanged. Without a provider or a selected object, it selects the first menu item.
        /// </summary>
        private void MarkSelectedItem()
        {
            if (_dataProvider != null && _selectedObject != null)
            {
                foreach (var item in _dataProvider.MenuItems)
                {
                    // The collection must be an IList, both for IndexOf and because a failed cast
                    // leaves null for the foreach.
                    var list=_dataProvider.GetRightCollection(item) as IList;

                    foreach (var rightEntity in list)
                    {
                        if (rightEntity is ActionEx && _selectedObject is ActionEx 
                            && ActionHelper.IsEqual((ActionEx)rightEntity, (ActionEx)_selectedObject))
                        {
                            // Setting the left selection first runs leftListBox_SelectionChanged,
                            // which loads that item's collection into the right list, so the index
                            // set next applies to it.
                            this.leftListBox.SelectedValue = item;
                            this.rightListBox.SelectedIndex = list.IndexOf(rightEntity);
                            return;
                        }
                    }
                }
            }
            else
            {
                this.leftListBox.SelectedIndex = 0;
            }
        }
        #endregion

        #region Event handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private void scrollRightList_Click(object sender, RoutedEventArgs e)
        {
            if (sender == scrollDownRightList)
            {
                this.rightListBox.ScrollDown();
            }
            else if (sender == scrollUpRightList)
            {
                this.rightListBox.ScrollUp();
            }
        }

        private void OnButton_Click(object sender, RoutedEventArgs e)
        {
            // The leave and close buttons both report "leave as is" to the provider before
            // closing.
            if (sender == this.leaveButton || sender == this.closeButton)
            {
                if(_dataProvider!=null)
                    _dataProvider.OnLeaveAsIs();

                this.Close();
            }
            else if (sender == this.confirmButton)
            {
                Confirm();
            }
            else if (sender == this.removeActionButton)
            {
                // Passes the current right selection, which can be null.
                if (_dataProvider != null)
                    this._dataProvider.OnRemoveClick(this.rightListBox.SelectedValue);
                
                this.Close();
            }
        }

        /// <summary>
        /// Shared by the confirm button, the orb image and double-click. The window closes even
        /// without a provider.
        /// </summary>
        private void Confirm()
        {
            if (_dataProvider != null)
                this._dataProvider.OnConfirmClick(this.rightListBox.SelectedValue);

            this.Close();
        }

        private void leftListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used. A cleared selection leaves model null and empties
            // the right list.
            object model = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            ICollection strList = null;

            if (_dataProvider != null && model != null)
                strList = _dataProvider.GetRightCollection(model);

            this.rightListBox.ItemsSource = strList;
        }

        /// <summary>
        /// The detail element currently placed on the canvas, kept so it can be removed when the
        /// selection changes.
        /// </summary>
        private UIElement _uiElement = null;

        private void rightListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no right selection, confirming is disabled and the description is blanked.
            bool noCoverDefined = rightListBox.SelectedValue == null;

            if (this.confirmButton != null)
            {
                this.confirmButton.IsEnabled = !noCoverDefined;
                this._orbImage.IsEnabled = !noCoverDefined;
            }

            if (noCoverDefined)
            {
                this.detailsTextBlock.Text = "";
                return;
            }

            if (_dataProvider != null)
            {
                ObjectDescriptor description = _dataProvider.GetDetails(rightListBox.SelectedValue);

                // The previous detail element is removed first; otherwise elements from earlier
                // selections would pile up on the canvas.
                if (_uiElement != null)
                {
                    this._canvas.Children.Remove(_uiElement);
                    _uiElement = null;
                }

                if (description.UIElement != null)
                {
                    this.detailsTextBlock.Text = String.Empty;

                    _uiElement = description.UIElement;
                    // Detail elements are always placed at canvas position (-10, 285).
                    Canvas.SetLeft(_uiElement, -10);
                    Canvas.SetTop(_uiElement, 285);
                    this._canvas.Children.Add(_uiElement);


                    // Gives phemes controls this window, so hovering their items can update the
                    // description text here.
                    if (_uiElement is IPhemesControl)
                        ((IPhemesControl)_uiElement).HostWindow = this;
                }

                this.detailsTextBlock.Text = description.Description;
            }
        }

        private void rightListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms only while confirm is enabled, that is, while a right item is
            // selected.
            if (this.confirmButton != null && this.confirmButton.IsEnabled)
                this.OnButton_Click(this.confirmButton, null);
        }

        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without calling the provider's OnLeaveAsIs.
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only Alt+F4 is cancelled; the buttons, Escape and Close() still close the window.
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
                ToolTipService.SetShowDuration(item, 3600000);//msec = 60 min

                // Item content must be a PersistEntity. Hovering shows that item's description,
                // and closing the tooltip restores the selected item's description.
                item.ToolTip = ((PersistEntity)item.Content).GameDisplayName;
                this.detailsTextBlock.Text = this._dataProvider.GetDescription(item.Content);
            }
        }

        private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            if (e.Source is ListBoxItem)
            {
                this.detailsTextBlock.Text = _dataProvider.GetDescription(this.rightListBox.SelectedItem);
            }
        }
    }
}

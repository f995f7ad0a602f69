/*
 * Lets the player pick one location from a list and returns it through SelectedObject. The caller
 * fills SelectionSource and may preset SelectedObject before showing the window; Window_Loaded
 * binds the list and restores that preselection. Clicking an item's text stores its data object
 * and closes the window. Changing the selection or hovering an item fills the description text and
 * portrait through ShowLocationInformation. When the hover tooltip closes, the panel goes back to
 * showing the selected item.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Telmero.UI.Utilities;
using ContentModel;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Telmero.UI.Views.Common
{
    public partial class SelectionLocationWindow
    {
        /// <summary>
        /// Holds the preset choice on entry and the clicked item on exit; it stays unchanged if the
        /// window closes without a pick.
        /// </summary>
        private object _selectedObject;

        public SelectionLocationWindow()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Read only once, in Window_Loaded, so setting it after the window has loaded has no
        /// effect on the list.
        /// </summary>
        public IList SelectionSource { get; set; }

        public object SelectedObject
        {
            get { return this._selectedObject; }
            set { this._selectedObject = value; }
        }

        #endregion

        #region Methods

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Description

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            this._objectList.ScrollUp();
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            this._objectList.ScrollDown();
        }

        /// <summary>
        /// A right-button press is marked handled and changes nothing. Any other press picks an
        /// item only if it landed on a TextBlock, whose DataContext is the bound item; presses on
        /// padding or borders do nothing.
        /// </summary>
        private void _objectList_ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            else 
            {
                if (e.OriginalSource is TextBlock)
                {
                    this._selectedObject = (e.OriginalSource as TextBlock).DataContext;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Cancels the close only while Alt+F4 is held, so that shortcut cannot dismiss the window;
        /// the close button and item clicks still close it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// With a bound source, the preselection goes through SelectedValue and the resulting
        /// SelectedItem is scrolled into view. Without one, it walks items placed directly in the
        /// list and selects the first ListBoxItem whose DataContext is the same reference as the
        /// preset object.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this._objectList.ItemsSource = this.SelectionSource;

            if (this.SelectedObject != null)
            {
                if (this._objectList.ItemsSource != null)
                {
                    this._objectList.SelectedValue = this._selectedObject;
                    this._objectList.ScrollIntoView(this._objectList.SelectedItem);
                }
                else
                {
                    foreach (ListBoxItem listBoxItem in this._objectList.Items)
                    {
                        if (listBoxItem.DataContext == this._selectedObject)
                        {
                            listBoxItem.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }
        
        #endregion

        #region Details

        /// <summary>
        /// Finds the inner ScrollViewer by the "PART_ContentHost" name in the scroller's template.
        /// It returns null when the scroller is missing or the template has no such part, and the
        /// line-scroll handlers then do nothing.
        /// </summary>
        private ScrollViewer ScrollViewer
        {
            get 
            {
                if (this.flowDocumentScroller != null)
                {
                    return this.flowDocumentScroller.Template.FindName("PART_ContentHost", this.flowDocumentScroller) as ScrollViewer; 
                }
                else
                {
                    return null;
                }
            }
        }

        private void UpDescButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.LineUp();
            }
        }

        private void DownDescButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.LineDown();
            }
        }
        
        /// <summary>
        /// A selected item that is not a Location becomes null, which clears the description text.
        /// </summary>
        private void _objectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Location location = null;
            if (this._objectList.SelectedItem != null)
            {
                location = this._objectList.SelectedItem as Location;
            }

            ShowLocationInformation(location);
        }        
        #endregion
        #endregion

        #region Tooltip
        /// <summary>
        /// A null location only clears the text and leaves the portrait as it was. Otherwise the
        /// text is the location's Description, except for the location named "Character's room",
        /// which gets a fixed sentence. The portrait comes only from Visualization.Content1024768.
        /// A null or zero-length buffer hides the image and both frames; Hidden rather than
        /// Collapsed keeps their layout space.
        /// </summary>
        private void ShowLocationInformation(Location location)
        {
            if (location == null)
            {
                this.detailsTextBlock.Text = string.Empty;
            }
            else 
            {
                this.detailsTextBlock.Text = location.Name == "Character's room" ? "There's no true advantage to staying in your room, though it may be less dangerous (and more boring) than other places you can go." : location.Description;
                byte[] portrait = null;
                if (location.Visualization != null && location.Visualization.Content1024768 != null)
                {
                    portrait = location.Visualization.Content1024768;
                }

                if (portrait != null && portrait.Length > 0)
                {
                    this._portraitImage.Source = ImageConvertor.ImageFromBuffer(portrait);
                    this.frameDecorBackground.Visibility = Visibility.Visible;
                    this.frameBackground.Visibility = Visibility.Visible;
                    this._portraitImage.Visibility = Visibility.Visible;
                }
                else
                {
                    this.frameDecorBackground.Visibility = Visibility.Hidden;
                    this.frameBackground.Visibility = Visibility.Hidden;
                    this._portraitImage.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Hovering a list item shows its GameDisplayName as the tooltip for up to 3600000 ms, one
        /// hour, and previews that item in the details panel. If the description document built for
        /// CMLocationDescription has no blocks, the event is marked handled, which stops the
        /// tooltip from opening, although the panel has already been updated.
        /// </summary>
        private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (e.Source is ListBoxItem)
            {
                ListBoxItem locationItem = (ListBoxItem)e.Source;
                ToolTipService.SetShowDuration(locationItem, 3600000);
                locationItem.ToolTip = (locationItem.Content as PersistEntity).GameDisplayName;
                ShowLocationInformation(locationItem.Content as Location);
                System.Windows.Documents.FlowDocument doc = new TooltipManager().GetAttributeInfo(Statistic.StatisticKey.CMLocationDescription);
                if (doc.Blocks.Count == 0)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Restores the panel to the selected item, or clears the text when nothing selected is a
        /// Location.
        /// </summary>
        private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            if (e.Source is ListBoxItem)
            {
                ShowLocationInformation(this._objectList.SelectedItem as Location);
            } 
        }

        #endregion
    }
}

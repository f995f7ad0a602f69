using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ContentModel;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Offers the player to end a duel with a monster by giving it one of the listed items. The
    /// host reads IsConfirm and SelectedItem once the window has closed.
    /// </summary>
    public partial class DuelGiftConfirmation : UserControl, IDisplayWindowControl
    {
        private CloseWindow _delegate;
        private List<ItemInstance> _items;

        public DuelGiftConfirmation(Monster monster)
        {
            InitializeComponent();
            _text.Text = string.Format("Give {0} a gift?", monster != null ? monster.GameDisplayName : string.Empty);
        }

        public CloseWindow Close
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        /// <summary>
        /// The items that can be given.
        /// </summary>
        public List<ItemInstance> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                _itemsListBox.ItemsSource = value;
            }
        }

        /// <summary>
        /// True only when the window was closed with the Give button.
        /// </summary>
        public bool IsConfirm { get; private set; }

        public ItemInstance SelectedItem
        {
            get { return _itemsListBox.SelectedItem as ItemInstance; }
        }

        private void ItemsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _giveButton.IsEnabled = SelectedItem != null;
        }

        /// <summary>
        /// Close is the host window's delegate; it must be set before a click.
        /// </summary>
        private void GiveButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirm = true;
            this.Close();
        }
    }
}

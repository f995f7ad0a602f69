using System.Collections;
using System.Windows;
using System.Windows.Controls;

using Telmero.UI.Controls;

namespace Telmero.UI.Views.Duel
{
    /// <summary>
    /// A captioned list of DuelListBoxRow rows for the duel screen. The add button under the rows
    /// raises AddClick, and a row's own button raises ChangeClick with that row kept as
    /// ClickedListBoxRow; either button shows only while its event has a handler.
    /// </summary>
    public class DuelListBox : UserControl
    {
        private readonly System.Windows.Controls.TextBlock _caption = new System.Windows.Controls.TextBlock();
        private readonly StackPanel _rows = new StackPanel();
        private readonly TransparentButton _addButton = new TransparentButton { Content = "Add", Visibility = Visibility.Collapsed };

        private RoutedEventHandler _addClick;
        private RoutedEventHandler _changeClick;

        public DuelListBox()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_caption, Dock.Top);
            DockPanel.SetDock(_addButton, Dock.Bottom);
            panel.Children.Add(_caption);
            panel.Children.Add(_addButton);
            panel.Children.Add(_rows);
            Content = panel;

            _addButton.Click += (sender, e) =>
            {
                if (_addClick != null)
                {
                    _addClick(this, e);
                }
            };
        }

        public event RoutedEventHandler AddClick
        {
            add
            {
                _addClick += value;
                _addButton.Visibility = Visibility.Visible;
            }
            remove
            {
                _addClick -= value;
                _addButton.Visibility = _addClick != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public event RoutedEventHandler ChangeClick
        {
            add
            {
                _changeClick += value;
                UpdateRowButtons();
            }
            remove
            {
                _changeClick -= value;
                UpdateRowButtons();
            }
        }

        public string Caption
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }

        /// <summary>
        /// The row whose button was pressed last; null until a row is clicked and after that row
        /// is removed.
        /// </summary>
        public DuelListBoxRow ClickedListBoxRow { get; private set; }

        /// <summary>
        /// Replaces all rows with one row per item; null just clears the list.
        /// </summary>
        public void SetItems(IEnumerable items)
        {
            _rows.Children.Clear();
            ClickedListBoxRow = null;

            if (items != null)
            {
                foreach (object item in items)
                {
                    AddItem(item);
                }
            }
        }

        public void AddItem(object item)
        {
            // The row is a logical child of the panel, so its button finds this list by walking
            // Parent.
            _rows.Children.Add(new DuelListBoxRow { DataContext = item, ShowButton = _changeClick != null });
        }

        public void RemoveClickedRow()
        {
            if (ClickedListBoxRow != null)
            {
                _rows.Children.Remove(ClickedListBoxRow);
                ClickedListBoxRow = null;
            }
        }

        /// <summary>
        /// Called by a row when its button is pressed.
        /// </summary>
        public void RaiseRowClick(DuelListBoxRow row, RoutedEventArgs e)
        {
            ClickedListBoxRow = row;
            if (_changeClick != null)
            {
                _changeClick(this, e);
            }
        }

        private void UpdateRowButtons()
        {
            foreach (DuelListBoxRow row in _rows.Children)
            {
                row.ShowButton = _changeClick != null;
            }
        }
    }
}

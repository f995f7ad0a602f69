/*
 * Wraps one data object as a checkable list entry whose IsChecked changes are routed through a
 * shared RadioListBoxItemManager, which keeps at most one entry checked. The entry also remembers
 * its ListBox so that it can rebuild that list's items.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Telmero.UI.Views.Storyline
{
    internal class RadioListBoxItem : INotifyPropertyChanged
    {
        private ListBox _listBox;
        private object _dataObject;
        private RadioListBoxItemManager _manager;
        private bool _IsChecked;

        public RadioListBoxItem(RadioListBoxItemManager manager, object dataObject, ListBox listBox)
            : this(manager)
        {
            _dataObject = dataObject;
            _listBox = listBox;
        }

        /// <summary>
        /// Every entry must have a manager; the public constructor chains here so this null check
        /// runs first.
        /// </summary>
        private RadioListBoxItem(RadioListBoxItemManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            _manager = manager;
        }

        public RadioListBoxItemManager Manager
        {
            get { return _manager; }
        }

        public string DisplayName
        {
            get { return _manager.GetDisplayName(_dataObject); }
        }

        public object DataObject
        {
            get { return _dataObject; }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                // The checked entry cannot be unchecked directly. Instead, the ListBox gets a
                // freshly built item list with this entry's index checked again, so the view goes
                // back to showing it checked.
                if (Manager.CheckedItem == this && !value)
                {
                    _listBox.ItemsSource = Manager.GetItemsCollection(Manager.DataObjects, _listBox.Items.IndexOf(this));
                    return;
                }
                // The manager is told before the field changes, so when it unchecks the previous
                // entry, that entry is no longer its CheckedItem and takes the normal path.
                _manager.OnCheckedChanged(this, value);
                _IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

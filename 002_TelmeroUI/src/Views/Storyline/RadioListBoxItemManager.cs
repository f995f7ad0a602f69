/*
 * Keeps single selection among RadioListBoxItem wrappers for one ListBox. GetItemsCollection wraps
 * a collection's objects and checks one by index. Every check then goes through OnCheckedChanged,
 * which records the new item, unchecks the old one and raises CheckedItemChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using Telmero.Statistic;

namespace Telmero.UI.Views.Storyline
{
    // Одиночный выбор объектов в ListBox
    internal class RadioListBoxItemManager
    {
        /// <summary>
        /// Set only by GetItemsCollection, so it stays null until that method has run once.
        /// </summary>
        private ICollection _dataObjects;
        private Converter<object, string> _getDisplayNameMethod;
        private ListBox _listBox;
        private RadioListBoxItem _checkedItem;

        public ICollection DataObjects
        {
            get { return _dataObjects; }
        }

        public RadioListBoxItemManager(ListBox listBox)
        {
            _listBox = listBox;
        }

        internal void OnCheckedChanged(RadioListBoxItem item, bool newChecked)
        {
            // Checking the already checked item, or any uncheck, changes nothing here.
            if (newChecked && _checkedItem != item)
            {
                RadioListBoxItem oldItem = _checkedItem;

                // The new item is stored before the old one is unchecked, so the old item's setter
                // sees it is no longer CheckedItem and does not rebuild the list.
                _checkedItem = item;

                if (oldItem != null)
                    oldItem.IsChecked = false;

                if (CheckedItemChanged != null)
                    CheckedItemChanged(this, EventArgs.Empty);
            }
        }

        public Converter<object, string> GetDisplayNameMethod
        {
            get { return _getDisplayNameMethod; }
            set { _getDisplayNameMethod = value; }
        }

        public string GetDisplayName(object dataObject)
        {
            // A supplied converter takes precedence even for null. Without one, null shows as
            // "(null)" and anything else uses ToString.
            if (_getDisplayNameMethod != null)
                return _getDisplayNameMethod(dataObject);
            else if (dataObject == null)
                return "(null)";
            else
                return dataObject.ToString();
        }

        public List<RadioListBoxItem> GetItemsCollection(ICollection dataObjects, int index)
        {
            _dataObjects = dataObjects;
            List<RadioListBoxItem> items = new List<RadioListBoxItem>();
            foreach (object dataObject in dataObjects)
                items.Add(new RadioListBoxItem(this, dataObject, _listBox));
            // An index past the end checks nothing: with three objects, index 2 checks the last
            // one and index 3 checks none.
            if (items.Count > index)
                items[index].IsChecked = true;
            return items;
        }

        public RadioListBoxItem CheckedItem
        {
            get { return _checkedItem; }
            set
            {
                // Checking goes through the item itself so that OnCheckedChanged does the
                // bookkeeping. An item belonging to another manager is rejected with
                // ArgumentException.
                if (value != null)
                {
                    if (value.Manager != this)
                        throw new ArgumentException();
                    value.IsChecked = true;
                }
                else if (_checkedItem != null)
                {
                    RadioListBoxItem oldItem = _checkedItem;
                    // Cleared before unchecking so the item's setter takes the ordinary uncheck
                    // path. No CheckedItemChanged is raised when clearing.
                    _checkedItem = null;
                    oldItem.IsChecked = false;
                }
            }
        }

        public event EventHandler CheckedItemChanged;

    }
}

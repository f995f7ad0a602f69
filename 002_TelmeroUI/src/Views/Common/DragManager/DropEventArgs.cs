/*
 * Event data for a drop between two ScrollList controls. It carries the source list, the
 * destination list, an integer index and the dragged object. Each is a plain settable property
 * with no checks, so any of them may be null or zero.
 */
using System;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Common.DragManager
{
    public class DropEventArgs : EventArgs
    {
        private ScrollList _source;

        public ScrollList Source
        {
            get { return _source; }
            set { _source = value; }
        }
        private ScrollList _dest;

        public ScrollList Dest
        {
            get { return _dest; }
            set { _dest = value; }
        }
        private int _index;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        private object _dragItem;

        public object DragItem
        {
            get { return _dragItem; }
            set { _dragItem = value; }
        }
    }
}

using System;
using System.Windows;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Common.DragManager
{
    /// <summary>
    /// Describes a drag moving over the cells of a ScrollList: the cell border marked before and
    /// the one under the mouse now (either may be null), the list dragged over, the list the item
    /// came from, and the dragged item.
    /// </summary>
    public class DragOverCellEventArgs : EventArgs
    {
        public UIElement OldBorder { get; set; }

        public UIElement NewBorder { get; set; }

        public ScrollList Dest { get; set; }

        public ScrollList Source { get; set; }

        public object DragItem { get; set; }
    }
}

using System;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Common.DragManager
{
    /// <summary>
    /// Describes a right click on an item of a ScrollList: the list and the item clicked.
    /// </summary>
    public class RightMouseClickEventArgs : EventArgs
    {
        public ScrollList Source { get; set; }

        public object ClickedItem { get; set; }
    }
}

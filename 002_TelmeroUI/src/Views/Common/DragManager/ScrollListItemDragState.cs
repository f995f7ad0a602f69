/*
 * Defines an attached bool, false by default, that flags a ListViewItem as being dragged. Any code
 * can read it, but SetIsBeingDragged is internal, so only this assembly can change it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Views.Common.DragManager
{
    public static class ScrollListItemDragState
    {
        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(ScrollListItemDragState), new UIPropertyMetadata(false));

        public static bool GetIsBeingDragged(ListViewItem item)
        {
            return (bool)item.GetValue(IsBeingDraggedProperty);
        }

        internal static void SetIsBeingDragged(ListViewItem item, bool value)
        {
            item.SetValue(IsBeingDraggedProperty, value);
        }
    }
}

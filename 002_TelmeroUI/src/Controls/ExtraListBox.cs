using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telmero.UI.Controls
{
    /// <summary>
    /// A ListBox that outside buttons can scroll a line up or down.
    /// </summary>
    public class ExtraListBox : ListBox
    {
        /// <summary>
        /// Raised when a mouse button goes down over one of the items, before the item selects
        /// itself; a handler that sets Handled stops the selection.
        /// </summary>
        public event MouseButtonEventHandler ItemMouseDown;

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (ItemMouseDown != null && IsInsideItem(e.OriginalSource as System.Windows.DependencyObject))
            {
                ItemMouseDown(this, e);
            }

            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Walks up from the pressed element to this list; true when a ListBoxItem lies on the way.
        /// </summary>
        private bool IsInsideItem(System.Windows.DependencyObject element)
        {
            while (element != null && element != this)
            {
                if (element is ListBoxItem)
                {
                    return true;
                }

                element = (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(element)
                    : System.Windows.LogicalTreeHelper.GetParent(element);
            }

            return false;
        }

        public void ScrollUp()
        {
            ScrollViewer viewer = FindScrollViewer(this);
            if (viewer != null)
            {
                viewer.LineUp();
            }
        }

        public void ScrollDown()
        {
            ScrollViewer viewer = FindScrollViewer(this);
            if (viewer != null)
            {
                viewer.LineDown();
            }
        }

        /// <summary>
        /// The ScrollViewer lives in the template, so it exists only once the list has been
        /// shown; before that null is returned and the scroll does nothing.
        /// </summary>
        private static ScrollViewer FindScrollViewer(System.Windows.DependencyObject element)
        {
            if (element is ScrollViewer)
            {
                return (ScrollViewer)element;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                ScrollViewer viewer = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (viewer != null)
                {
                    return viewer;
                }
            }

            return null;
        }
    }
}

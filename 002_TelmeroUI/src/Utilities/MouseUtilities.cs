/*
 * Reads the cursor position from Win32 in screen pixels and converts it into the coordinate space
 * of a WPF Visual. IsMouseOver builds on that conversion to test the cursor against the visual's
 * descendant bounds.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Telmero.UI.Utilities
{
    /// <summary>
    /// public class MouseUtilities
    /// </summary>
    public class MouseUtilities
    {
        /// <summary>
        /// Win32Point
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            /// <summary>
            /// Sequential layout with two ints matches the Win32 POINT structure that GetCursorPos
            /// fills in.
            /// </summary>
            public int X;
            public int Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(System.IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Gets the mouse position relative to the given visual
        /// </summary>
        /// <param name="relativeTo"></param>
        /// <returns></returns>
        public static Point GetMousePosition(Visual relativeTo)
        { 
            var w32Mouse = new Win32Point(); 
            GetCursorPos(ref w32Mouse);
            
            // PointFromScreen maps the screen point into the visual's own space; the visual must
            // be attached to a presentation source for this to work.
            return relativeTo.PointFromScreen(new Point(w32Mouse.X, w32Mouse.Y));
        }

        /// <summary>
        /// MouseUtilities.IsMouseOver(elA)
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsMouseOver(Visual target)
        {
            const int margin = 5;
            var targetBounds = VisualTreeHelper.GetDescendantBounds(target);
            var mousePos = GetMousePosition(target);
            // The point is shifted up and left by 5 before the test. For bounds starting at (0,0),
            // a cursor at (3,3) checks (-2,-2) and reports false, while a cursor at (8,8) checks
            // (3,3) and reports true.
            return targetBounds.Contains(new Point(mousePos.X - margin, mousePos.Y - margin));
        }
    }
}

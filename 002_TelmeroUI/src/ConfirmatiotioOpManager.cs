/*
 * Shows a modal "are you sure" dialog at a fixed offset from the main window's container view and
 * returns its dialog result. It returns false without showing anything if the main window is not
 * an IMainWindow or its container is not a ContainerGrid.
 */
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.UI.Views.Display;
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI
{
    public static class ConfirmatiotioOpManager
    {
        public static bool? ConfirmOperation(string message)
        {
            IMainWindow mw = Application.Current.MainWindow as IMainWindow;

            if (mw == null)
                return false;

            ContainerGrid containerGrid = mw.MainContainer as ContainerGrid;

            if (containerGrid == null)
                return false;

            // The offsets are added to the view's screen origin, so an origin of (100, 50) places
            // the dialog at (470, 510).
            Point p = ((UserControl)containerGrid.ContainerView).PointToScreen(new Point(0, 0));

            DisplayWindow displayWindow = new DisplayWindow()
            {
                Owner = Application.Current.MainWindow,
                Left = p.X + 370,
                Top = p.Y + 460,
                Context = new AreYouSureControl() { Message = message }
            };

            return displayWindow.ShowDialog();
        }
    }
}

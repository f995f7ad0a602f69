using Telmero.UI.Views.Display;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Provides a method for the user control to tell the window to close.
    /// This is used with the results of a true/false message.
    /// </summary>
    public delegate void CloseWindow();

    /// <summary>
    /// A user control hosted in a display window that can ask the window to close.
    /// </summary>
    public interface IDisplayWindowControl
    {
        /// <summary>
        /// Calling this delegate while it is still null throws, so check before invoking.
        /// </summary>
        CloseWindow Close { get; set; }
    }
}

using System;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Content that can be shown in a display window.
    /// </summary>
    public interface IDisplayContent
    {
        /// <summary>
        /// Whether the content currently allows its window to be closed.
        /// </summary>
        bool AllowClose { get; }

        /// <summary>
        /// Raised when the content receives input.
        /// </summary>
        event EventHandler Input;
    }
}

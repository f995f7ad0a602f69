/*
 * Pairs a UI element with a description, which is empty by default.
 */
using System.Windows;

namespace Telmero.UI.Views.Common
{
    public class ObjectDescriptor
    {
        public UIElement UIElement;
        public string Description = string.Empty;
    }
}

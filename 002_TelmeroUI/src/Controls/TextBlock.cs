/*
 * Adds a bindable IsUnderline flag to the WPF TextBlock that switches an underline decoration on
 * and off.
 */
using System.Windows;
using System.Windows.Documents;

namespace Telmero.UI.Controls
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
        public static readonly DependencyProperty IsUnderlineProperty =
          DependencyProperty.Register("IsUnderline", typeof(bool),
          typeof(Telmero.UI.Controls.TextBlock),
          new FrameworkPropertyMetadata(false, OnIsUnderlineChanged));

        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
          
        }


        /// <summary>
        /// Turning the flag off sets TextDecorations to null, which removes any other decoration
        /// set on the block as well, not only the underline.
        /// </summary>
        private static void OnIsUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as Telmero.UI.Controls.TextBlock;
            bool value = (bool)e.NewValue;
            if (value)
                textBlock.TextDecorations = System.Windows.TextDecorations.Underline;
            else
                textBlock.TextDecorations = null;
        }
    }
}

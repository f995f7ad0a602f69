/*
 * Confirmation body for a dialog: setting Message writes the text straight into _text. Clicking
 * the button walks up the logical parents to the hosting Window and sets its DialogResult to true,
 * which closes a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for AreYouSureControl.xaml
    /// </summary>
    public partial class AreYouSureControl : UserControl
    {
        private string _message;

        public AreYouSureControl()
        {
            InitializeComponent();
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                _text.Text = _message;
            }
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var window = GetWindow();
            if (window != null)
            {
                window.DialogResult = true;
            }   
        }

        private Window GetWindow()
        {
            // Follows Parent rather than the visual tree; each ancestor is cast to
            // FrameworkElement, and null is returned when no Window is found.
            for (FrameworkElement parent = (FrameworkElement)Parent; parent != null; parent = (FrameworkElement) parent.Parent)
            {
                if (parent is Window)
                {
                    return (Window) parent;
                }
            }
            return null;
        }
    }
}

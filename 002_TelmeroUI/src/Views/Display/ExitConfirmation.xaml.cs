/*
 * Confirmation body whose only button invokes the CloseWindow delegate assigned through Close,
 * leaving the closing to the host; the delegate must be set before the button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for ExitConfirmation.xaml
    /// </summary>
    public partial class ExitConfirmation : UserControl, IDisplayWindowControl
    {
        private CloseWindow _delegate;

        public ExitConfirmation()
        {
            InitializeComponent();
        }

        private void TransparentButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public CloseWindow Close
        {
            get { return _delegate; }
            set { _delegate = value; }
        }
    }
}

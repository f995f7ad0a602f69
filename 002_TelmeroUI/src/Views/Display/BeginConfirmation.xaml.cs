/*
 * A display control whose transparent button runs the CloseWindow delegate assigned through Close.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for BeginConfirmation.xaml
    /// </summary>
    public partial class BeginConfirmation : UserControl, IDisplayWindowControl
    {
        private CloseWindow _delegate;
        public BeginConfirmation()
        {
            this.InitializeComponent();
        }

        public CloseWindow Close
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        private void TransparentButton_Click(object sender, RoutedEventArgs e)
        {
            // The delegate must be assigned before the button is clicked; the click only invokes
            // it.
            this.Close();
        }
    }
}

using System.Windows;

namespace Telmero.UI.Views.Common
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow
    {
        /// <summary>
        /// Has no logic of its own; everything it shows comes from its XAML.
        /// </summary>
        public WaitWindow()
        {
            InitializeComponent();
        }
    }
}

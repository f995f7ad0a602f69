using System.Windows;
using System.Windows.Documents;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Modal window showing the Rimbal rules document the Rimbal control builds. Its width is set
    /// in XAML, since the caller centres it on the screen before it is shown.
    /// </summary>
    public partial class RimbalRulesWindow : Window
    {
        public RimbalRulesWindow()
        {
            InitializeComponent();
        }

        public FlowDocument Document
        {
            get { return _viewer.Document; }
            set { _viewer.Document = value; }
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using System.Windows;
using System.Windows.Input;

namespace Telmero.UI.Views.Artificing
{
    /// <summary>
    /// Modal window around the artificing control, opened by the main container for
    /// DisplayArtifice.
    /// </summary>
    public partial class ArtificingWindow : Window
    {
        public ArtificingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This passes straight through to the hosted artificing control, which stores the crafted
        /// item in it under "Artifice".
        /// </summary>
        public Telmero.Common.Commands.CommandParam ArtificeParam
        {
            get { return _artificingControl.ArtificeParam; }
            set { _artificingControl.ArtificeParam = value; }
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Alt+F4 does not close this window. Closing it any other way goes ahead.
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        }
    }
}

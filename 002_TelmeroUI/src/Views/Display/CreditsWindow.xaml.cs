using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for CreditsWindow.xaml
    /// </summary>
    public partial class CreditsWindow : Window
    {
        public CreditsWindow()
        {
            InitializeComponent();
            // Escape closes the window at any time, even while the credits are still scrolling.
            this.KeyDown += new KeyEventHandler(CreditsWindow_KeyDown);
        }

        void CreditsWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Loads rtf text into the rtf - control and begins the animated 
        /// scrolling of the text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The credits are an RTF resource embedded in the assembly. The stream is disposed as
            // soon as the text has loaded.
            using (Stream rtfStream = Application.GetResourceStream(
                new System.Uri("/Telmero.UI;component/Images/UI-Credits/UI-Credits.rtf",
                System.UriKind.RelativeOrAbsolute)).Stream)
            {
                // The range spans the whole document, so loading replaces any text the box already
                // held.
                TextRange tr = new TextRange(textBox.Document.ContentStart,
                    textBox.Document.ContentEnd);
                tr.Load(rtfStream, DataFormats.Rtf);
            }

            ((Storyboard)Resources["Move"]).Completed += new System.EventHandler(CreditsWindow_Completed);
            ((Storyboard)Resources["Move"]).Begin(); // Start the moving!
        }

        /// <summary>
        /// When the end of the text has been reached, place the close button toward the middle of the screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreditsWindow_Completed(object sender, System.EventArgs e)
        {
            // Centres the button in the window. With the XAML size of 100 by 30 in an 800 by 600
            // window, its top-left corner lands at 350, 285.
            exitButton.Margin = new Thickness(this.ActualWidth / 2 - exitButton.Width / 2, this.ActualHeight / 2 - exitButton.Height / 2, 0, 0);
            exitButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

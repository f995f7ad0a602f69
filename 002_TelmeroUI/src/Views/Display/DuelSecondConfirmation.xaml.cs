using System.Windows;
using System.Windows.Controls;
using ContentModel;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Asks the player whether the given character is to be their second in a duel. The host reads
    /// IsConfirm once the window has closed.
    /// </summary>
    public partial class DuelSecondConfirmation : UserControl, IDisplayWindowControl
    {
        private CloseWindow _delegate;

        public DuelSecondConfirmation(Character character)
        {
            InitializeComponent();
            _text.Text = string.Format("Accept {0} as your second?", character != null ? character.GameDisplayName : string.Empty);
        }

        public CloseWindow Close
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        /// <summary>
        /// True only when the window was closed with the Accept button.
        /// </summary>
        public bool IsConfirm { get; private set; }

        /// <summary>
        /// Close is the host window's delegate; it must be set before a click.
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirm = true;
            this.Close();
        }
    }
}

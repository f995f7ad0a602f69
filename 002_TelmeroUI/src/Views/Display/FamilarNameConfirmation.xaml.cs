using System;
using System.Windows;
using System.Windows.Controls;

namespace Telmero.UI.Views.Display
{
    /// <summary>
    /// Interaction logic for FamilarNameConfirmation.xaml
    /// </summary>
    public partial class FamilarNameConfirmation : UserControl, IDisplayContent
    {
        /// <summary>
        /// The getter trims the text and the setter stores it unchanged, so a value can read back
        /// differently.
        /// </summary>
        public string FamilarName
        {
            get
            {
                return _name.Text.Trim();
            }
            set
            {
                _name.Text = value;
            }
        }

        /// <summary>
        /// If the framework is allowed to close the
        /// dialog box straight away (when the content
        /// is valid)
        /// </summary>
        public bool AllowClose
        {
            get
            {
                // A name made only of whitespace counts as empty and keeps the dialog open.
                return _name.Text.Trim().Length > 0;
            }
        }

        /// <summary>
        /// When the input changes
        /// </summary>
        public event EventHandler Input;

        /// <summary>
        /// Initialise
        /// </summary>
        public FamilarNameConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised on every keystroke so listeners can re-query AllowClose.
        /// </summary>
        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Input != null)
                Input(sender, EventArgs.Empty);
        }
    }
}

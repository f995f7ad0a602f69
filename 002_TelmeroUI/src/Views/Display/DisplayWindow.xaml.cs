/*
 * Hosts a content object in a window: setting Context passes it to _contextArea and, if it
 * implements IDisplayWindowControl, gives it a Close callback that ends the dialog with a true
 * result. Closing is cancelled while Alt+F4 is held or while the content area disallows it.
 */
namespace Telmero.UI.Views.Display
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    ///     Interaction logic for DisplayWindow.xaml
    /// </summary>
    public partial class DisplayWindow
    {
        #region Properties

        /// <summary>
        ///     Gets or sets Context.
        /// </summary>
        public object Context
        {
            get
            {
                return this._contextArea.Context;
            }

            set
            {
                this._contextArea.Context = value;

                // A value that does not implement IDisplayWindowControl is still displayed but
                // gets no callback, so it cannot close the window itself.
                if (value is IDisplayWindowControl)
                {
                    var idisplay = (IDisplayWindowControl)value;

                    idisplay.Close = new CloseWindow(
                        () =>
                            {
                                // DialogResult is set before Close so a ShowDialog caller receives
                                // true; WPF throws if this window was not opened with ShowDialog.
                                this.DialogResult = true;
                                this.Close();
                            });
                }
            }
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DisplayWindow" /> class.
        /// </summary>
        public DisplayWindow()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Methods

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This also cancels the content's own Close callback while AllowClose is false,
            // because that callback ends up here too.
            if ((Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt) || !this._contextArea.AllowClose)
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}

/*
 * Hosts either plain text or a UIElement, switching between a scrollable text viewer and a content
 * canvas by the type of Context. When the context implements IDisplayContent, this control exposes
 * its AllowClose flag and forwards its Input event through this control's own Input event. That
 * subscription moves each time Context is replaced, so only the current context is forwarded. The
 * scroll buttons reach into the viewer's template for its ScrollViewer part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telmero.UI.Views.Display
{
    public partial class DisplayControl : UserControl
    {
        //--------------------------------------------------------------------
        //- Fields   ---------------------------------------------------------
        private object _context;
        public event EventHandler Input;

        //--------------------------------------------------------------------
        //- Properties   -----------------------------------------------------
        public object Context
        {
            get => _context;
            set
            {
                // Detach from the old context first, so a replaced context can no longer raise
                // Input through this control.
                if (_context is IDisplayContent)
                {
                    ((IDisplayContent)_context).Input -= DisplayControl_Input;
                }
                _context = value;

                if (_context is string)
                {
                    _viewer.Visibility = Visibility.Visible;
                    _contentCanvas.Visibility = Visibility.Collapsed;
                    SetText(_context as string);
                }
                else
                {
                    _viewer.Visibility = Visibility.Collapsed;
                    _contentCanvas.Visibility = Visibility.Visible;
                    // Anything that is not a string, including null, takes the canvas path.
                    SetControl(_context as UIElement);
                }

                if (_context is IDisplayContent)
                {
                    ((IDisplayContent)_context).Input += DisplayControl_Input;
                }
            }
        }

        public bool AllowClose
        {
            get
            {
                // True unless the context is IDisplayContent and reports false, so plain text and
                // ordinary elements can always be closed.
                return !(Context is IDisplayContent) || ((IDisplayContent)Context).AllowClose;
            }
        }
        //--------------------------------------------------------------------
        //- Construction     -------------------------------------------------
        public DisplayControl()
        {
            InitializeComponent();
        }

        //--------------------------------------------------------------------
        //- Event Handling   -------------------------------------------------
        private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            // PART_ContentHost is the ScrollViewer inside the viewer's template; if the template
            // holds no such part, the click does nothing.
            ScrollViewer viewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
            if (viewer != null)
            {
                viewer.LineUp();
            }
        }

        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer viewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
            if (viewer != null)
            {
                viewer.LineDown();
            }
        }

        //--------------------------------------------------------------------
        //- Custom Methods ---------------------------------------------------
        private void SetControl(UIElement UIElement)
        {
            _contentCanvas.Children.Clear();
            _contentCanvas.Children.Add(UIElement);
        }

        private void SetText(string text)
        {
            _textParagraph.Inlines.Clear();
            _textParagraph.Inlines.Add(text);
        }

        /// <summary>
        /// Re-raises with the original sender, so listeners see the content object, not this
        /// control.
        /// </summary>
        private void DisplayControl_Input(object sender, EventArgs e)
        {
            if (Input != null)
            {
                Input(sender, e);
            }
        }
    }
}

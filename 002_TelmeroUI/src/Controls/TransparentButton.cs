using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telmero.UI.Controls
{
    /// <summary>
    /// A Button drawn as an image with one picture per state (default, hover, pressed, disabled)
    /// over its content, without the system chrome. The image is a TransparentImage, so clicks on
    /// its fully transparent pixels fall through; a state whose image is not set shows the
    /// default image.
    /// </summary>
    public class TransparentButton : Button
    {
        public static readonly DependencyProperty DefaultImageSourceProperty =
            DependencyProperty.Register("DefaultImageSource", typeof(ImageSource), typeof(TransparentButton),
            new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        public static readonly DependencyProperty HoverImageSourceProperty =
            DependencyProperty.Register("HoverImageSource", typeof(ImageSource), typeof(TransparentButton),
            new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource", typeof(ImageSource), typeof(TransparentButton),
            new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        public static readonly DependencyProperty DisabledImageSourceProperty =
            DependencyProperty.Register("DisabledImageSource", typeof(ImageSource), typeof(TransparentButton),
            new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        private const string ImagePartName = "PART_Image";

        private TransparentImage _image;

        static TransparentButton()
        {
            // No theme style applies, so the theme's background, border and focus look stay off.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransparentButton),
                new FrameworkPropertyMetadata(typeof(TransparentButton)));
        }

        public TransparentButton()
        {
            Template = CreateTemplate();
            FocusVisualStyle = null;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public ImageSource DefaultImageSource
        {
            get { return (ImageSource)GetValue(DefaultImageSourceProperty); }
            set { SetValue(DefaultImageSourceProperty, value); }
        }

        public ImageSource HoverImageSource
        {
            get { return (ImageSource)GetValue(HoverImageSourceProperty); }
            set { SetValue(HoverImageSourceProperty, value); }
        }

        public ImageSource PressedImageSource
        {
            get { return (ImageSource)GetValue(PressedImageSourceProperty); }
            set { SetValue(PressedImageSourceProperty, value); }
        }

        public ImageSource DisabledImageSource
        {
            get { return (ImageSource)GetValue(DisabledImageSourceProperty); }
            set { SetValue(DisabledImageSourceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _image = GetTemplateChild(ImagePartName) as TransparentImage;
            UpdateImage();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty || e.Property == IsPressedProperty || e.Property == IsEnabledProperty)
            {
                UpdateImage();
            }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransparentButton)d).UpdateImage();
        }

        /// <summary>
        /// Disabled wins over pressed, pressed over hover.
        /// </summary>
        private void UpdateImage()
        {
            if (_image == null)
            {
                return;
            }

            ImageSource source = null;
            if (!IsEnabled)
            {
                source = DisabledImageSource;
            }
            else if (IsPressed)
            {
                source = PressedImageSource;
            }
            else if (IsMouseOver)
            {
                source = HoverImageSource;
            }

            _image.Source = source ?? DefaultImageSource;
        }

        /// <summary>
        /// A Grid painted with the button's Background (none unless set) holding the state image
        /// under the content, so neither the raised look nor the focus rectangle of the default
        /// template appears.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));

            var image = new FrameworkElementFactory(typeof(TransparentImage), ImagePartName);
            image.SetValue(Image.StretchProperty, Stretch.None);
            grid.AppendChild(image);

            // The content takes clicks over its whole box, not only on its drawn pixels.
            var contentBox = new FrameworkElementFactory(typeof(Border));
            contentBox.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            contentBox.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            contentBox.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            contentBox.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            grid.AppendChild(contentBox);

            return new ControlTemplate(typeof(TransparentButton)) { VisualTree = grid };
        }
    }
}

/*
 * Shows an actor's picture and name, and opens the information view for that actor when the name
 * is clicked. Setting Actor fills Photo and PhotoCaption before storing the actor: a Player gets
 * the cached photo, and any other actor gets its visualization buffer decoded.
 * CaptionVerticalOffset is a dependency property whose change handler shifts the name's bottom
 * margin by the difference between the new and old values. The offset is therefore applied on top
 * of whatever margin the markup set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.UI.Views.Information;

namespace Telmero.UI.Views.Portrait
{
    public partial class Portrait : UserControl
    {
        //---------------------------- FIELDS  ---------------------------------
        //-

        private AttributedActor _actor;

        #region public double CaptionVerticalOffset

        /// <summary>
        /// Registered with AffectsMeasure and AffectsRender and a default of 0.0, so the first
        /// change from the default adds the whole new value to the bottom margin.
        /// </summary>
        public static readonly DependencyProperty CaptionVerticalOffsetProperty =
            DependencyProperty.Register(
                nameof(CaptionVerticalOffset),
                typeof(double),
                typeof(Portrait),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPropertyChanged));

        public double CaptionVerticalOffset
        {
            get { return (double)GetValue(CaptionVerticalOffsetProperty); }
            set { SetValue(CaptionVerticalOffsetProperty, value); }
        }

        #endregion

        //--------------------------- PROPERTIES  ------------------------------
        //-

        public System.Windows.Media.ImageSource Photo
        {
            get { return _photo.Source; }
            set { _photo.Source = value; }
        }

        public string PhotoCaption
        {
            get { return _name.Text; }
            set { _name.Text = value; }
        }

        public AttributedActor Actor
        {
            get { return _actor; }
            set
            {
                // An actor without a Visualization gets no photo, even when it is a Player.
                if (value != null && value.Visualization != null)
                {
                    System.Windows.Media.Imaging.BitmapImage img = null;
                    if(value is Player)
                    {
                        // Player pictures come from ArtChache.Photo instead of the actor's
                        // visualization content.
                        img = ArtChache.Photo;
                    }
                    else
                    {
                        img = ImageConvertor.ImageFromBuffer(value.Visualization.Content1024768);
                    }
                    Photo = img;
                }
                else
                {
                    Photo = null;
                }

                // A null actor sets the caption to an empty string, so the previous actor's name
                // is not left showing.
                if (value != null)
                {
                    PhotoCaption = value.GameDisplayName;
                }
                else
                {
                    PhotoCaption = string.Empty;
                }

                _actor = value;
            }
        }

        //----------------------------- START UP ------------------------------
        //-

        // Constructors ---------------------------------------

        public Portrait()
        {
            InitializeComponent();
        }

        // Private Methods ------------------------------------
        private void _name_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicks are marked handled and ignored; a press of any other button sends an
            // Information command.
            if(e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            Telmero.Common.Commands.CommandDispatcher dispatcher = Telmero.Common.Commands.CommandDispatcher.Instance;
            Command cmd = new Command(Telmero.Common.Commands.CommandEnum.Information);
            InformationParam param = new InformationParam();
            param.Entity = _actor;
            cmd.Param = param;
            // The command carries the current _actor as its entity, which is null when no actor is
            // set, and the sender is passed as null.
            dispatcher.SendCommand(null, cmd);
        }

        // Event Management -----------------------------------

        private static void OnPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            Portrait portrait = sender as Portrait;

            if (e.Property == CaptionVerticalOffsetProperty)
            {
                TextBlock block = portrait._name;
                Thickness margin = block.Margin;
                // Example: with a bottom margin of 5, a change from 0 to 10 gives 15, and a later
                // change to 4 subtracts 6, giving 9.
                margin.Bottom += (double)e.NewValue - (double)e.OldValue;
                block.Margin = margin;
            }
        }
    }
}

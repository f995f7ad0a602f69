/*
 * Shows an image for a round number, or a fixed image when IsClosedOrder is set, and reloads the
 * picture each time either property is assigned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Interaction logic for RoundControl.xaml
    /// </summary>
    public partial class RoundControl : UserControl
    {
        private int _round;

        private bool _isClosedOrder;

        public RoundControl()
        {
            InitializeComponent();
        }

        public bool IsClosedOrder
        {
            get
            {
                return _isClosedOrder;
            }
            set
            {
                _isClosedOrder = value;

                Update();
            }
        }

        public int Round 
        {
            get
            {
                return _round;
            }
            set
            {
                _round = value;
                Update();
            }
        }

        private void Update()
        {

            // IsClosedOrder takes priority over Round. Otherwise a Round of 3, for example, loads
            // UI-Rimbal-Round-3.png, and a Round of 0 or less keeps whatever picture is already
            // shown.
            if (IsClosedOrder)
                LoadImage("/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Round.png");
            else if (Round > 0)
                LoadImage(string.Format("/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Round-{0}.png", Round));
        }

        private void LoadImage(string path)
        {
            // The paths are relative pack URIs into the Telmero.UI assembly's resources.
            _picture.Source = new BitmapImage(new Uri(path, UriKind.Relative));
        }

    

    }
}

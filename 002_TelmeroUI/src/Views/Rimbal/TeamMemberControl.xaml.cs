/*
 * A UserControl that shows one team member: the name, a colored bullet on the left or right, and
 * bold text for the captain. Property setters write straight to the named XAML elements, so they
 * work only after InitializeComponent has run in the constructor. A left click selects the player
 * in the owning TeamViewControl, if one is set, and sends a ShowInformation command for that
 * player. A click with the right button pressed is marked handled and does nothing else.
 */
using System;
using System.Windows.Input;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Rimbal;
using Telmero.UI.Views.Information;
using ContentModel;
using System.Windows.Controls;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Interaction logic for TeamMemberControl.xaml
    /// </summary>
    public partial class TeamMemberControl : UserControl
    {
        PlayerType _playerType;
        bool _isCaptain;
        Character _player;

        public TeamMemberControl()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Whether this player is the team captain (control will be shown in bold)
        /// </summary>
        public bool IsCaptain
        {
            get
            {
                return _isCaptain;
            }
            set
            {
                // The captain flag is applied to the name's font weight right away, and setting
                // false restores the normal weight.
                _isCaptain = value;
                if (_isCaptain)
                {
                    _playerName.FontWeight = System.Windows.FontWeights.Bold;
                }
                else
                {
                    _playerName.FontWeight = System.Windows.FontWeights.Normal;
                }
            }
        }
        
        /// <summary>
        /// Indicates whether to display the player on the Left or Right
        /// </summary>
        public System.Windows.HorizontalAlignment PlayerAligment
        {
            get
            {
                return _playerName.HorizontalAlignment;
            }
            set
            {
                _playerName.HorizontalAlignment = value;
                // Only Left and Right switch the bullets. Other alignments still move the name but
                // leave both bullets' visibility as they were.
                if (value == System.Windows.HorizontalAlignment.Left)
                {
                    _leftPlayerBullet.Visibility = System.Windows.Visibility.Visible;
                    _rigthPlayerBullet.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (value == System.Windows.HorizontalAlignment.Right)
                {
                    _leftPlayerBullet.Visibility = System.Windows.Visibility.Collapsed;
                    _rigthPlayerBullet.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Sets the type of the player (color of the bullet)
        /// </summary>
        public PlayerType PlayerType
        {
            get
            {
                return _playerType;
            }
            set
            {
                _playerType = value;
                //Bullet order is Red, White, Grey, Yellow
                string imageBullet = "";
                // Each listed PlayerType picks one bullet image; a value outside these four cases
                // leaves imageBullet empty.
                switch (_playerType)
                {
                    case PlayerType.Injure:
                        imageBullet = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Team-Bullet-red.png";
                        break;
                    case PlayerType.Default:
                        imageBullet = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Team-Bullet-White.png";
                        break;
                    case PlayerType.Reserve:
                        imageBullet = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Team-Bullet-Grey.png";
                        break;
                    case PlayerType.Penalty:
                        imageBullet = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Team-Bullet-Yellow.png";
                        break;
                }
                // Both bullets get the same image, and PlayerAligment decides which one is
                // visible. A separate BitmapImage is created for each element.
                _leftPlayerBullet.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageBullet, UriKind.Relative));
                _rigthPlayerBullet.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageBullet, UriKind.Relative));
            }
        }

        /// <summary>
        /// The player, if any, that this control represents
        /// </summary>
        public Character Player
        {
            get { return _player; }
            set 
            { 
                _player = value;
                // Setting null leaves the previously shown name in place. The value is cast to
                // Actor for ShortDisplayName, so a Character that is not an Actor throws
                // InvalidCastException.
                if (value != null)
                {
                    _playerName.Text = ((Actor)value).ShortDisplayName;
                }
            }
        }

        /// <summary>
        /// Optional owner to notify on a left click. When it is null, the click still sends the
        /// information command.
        /// </summary>
        public TeamViewControl TeamView { get; set; }

        private void _playerName_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The right-button check comes first, so a press with the right button down never
            // selects the player or opens information, even when another button is also pressed.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                //  Handle this event so that people can't see the context menu from SummaryPlayerList by right clicking.
                e.Handled = true;
            }
            else
            {
                if (TeamView != null)
                {
                    TeamView.Select(this.Player);
                }

                // The command goes out with a null sender and carries the current Player, which
                // may be null if it was never set.
                var dispatcher = CommandDispatcher.Instance;
                dispatcher.SendCommand(null, 
                    new Command
                    {
                        CommandKey = CommandEnum.ShowInformation,
                        Param = new InformationParam{ Entity = this.Player }
                    });
            }
        }
    }
}

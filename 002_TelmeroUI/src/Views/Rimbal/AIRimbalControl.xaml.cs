/*
 * Shows the AI team of the current Rimbal game. On load it binds the team and its attitude text,
 * marks the team loaded and calls Update, which refreshes the roster and seven attribute scores.
 * Until a load succeeds, Update does nothing. Close shows a door over the team and Open shows the
 * team; clicking a player closes it.
 */
using System.Windows;
using System.Windows.Controls;
using ContentModel;
using Telmero.Storage;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Interaction logic for AIRimbalControl.xaml
    /// </summary>
    public partial class AIRimbalControl : UserControl
    {
        /// <summary>
        /// Set only after Loaded has bound the team; it guards Update against calls made earlier or
        /// after a failed load.
        /// </summary>
        private bool _teamLoaded = false;

        public AIRimbalControl()
        {
            InitializeComponent();
        }

        public void Update()
        {
            // Если команда еще не была загружена, отменяем обновление
            if (!_teamLoaded) return;

            // Обновляем состав AI-команды
            _aiTeam.Update();

            // Отображаем информацию о характеристиках игроков
            UpdateStatistic();
        }

        private void UpdateStatistic()
        {
            this.UpdateAttribute(this._strength, AttributeType.Strength);
            this.UpdateAttribute(this._luck, AttributeType.Luck);
            this.UpdateAttribute(this._intellege, AttributeType.Intelligence);
            this.UpdateAttribute(this._insight, AttributeType.Insight);

            this.UpdateAttribute(this._fitness, AttributeType.Fitness);
            this.UpdateAttribute(this._finesse, AttributeType.Finesse);
            this.UpdateAttribute(this._charm, AttributeType.Charm);
        }

        public void Close()
        {
            _door.Visibility = Visibility.Visible;
            _team.Visibility = Visibility.Hidden;
        }

        public void Open()
        {
            _door.Visibility = Visibility.Hidden;
            _team.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The parameter is whichever score control is passed, not only strength; the value is read
        /// from the current AI team on each call.
        /// </summary>
        void UpdateAttribute(RimbalScoreControl _strength, 
                                    AttributeType attributeType)
        {
            _strength.Score = Repository.Game.RimbalSystem.
                CurrentGame.AITeam.GetAttributeValue(attributeType);
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _openButton_Click(object sender, RoutedEventArgs e)
        {
            Open();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If anything throws before _teamLoaded is set, the failure is swallowed and later
            // Update calls stay no-ops.
            try
            {
                // Загружаем состав AI-команды
                _aiTeam.Team = Repository.Game.RimbalSystem.CurrentGame.AITeam;

                _attitude.Text = Repository.Game.RimbalSystem.CurrentGame.AITeam.Attitude;

                _teamLoaded = true;

                Update();
            }
            catch
            {}
        }

        /// <summary>
        /// Choosing a player hides the team behind the door.
        /// </summary>
        private void _aiTeam_PlayerClick(object sender, System.EventArgs e)
        {
            this.Close();
        }

    }
}

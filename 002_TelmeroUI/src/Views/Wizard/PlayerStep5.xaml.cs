using System;
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Adapters;

namespace Telmero.UI.Views.Wizard
{
    /// <summary>
    /// Wizard page 5, the last one: it asks the new magician, by name and college, whether they
    /// are impatient to start. Next on this page starts the game.
    /// </summary>
    public partial class PlayerStep5 : UserControl, IContainerView
    {
        CreatePlayerAdapter _adapter = new CreatePlayerAdapter();

        public PlayerStep5()
        {
            InitializeComponent();
        }

        #region IContainerView

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Conclusion; }
        }

        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// The container sends ShowMainContent before it starts the game; the page has nothing of
        /// its own to store, since the earlier pages wrote the player already.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
        }

        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        /// <summary>
        /// Read on every Loaded, so going back to change the name or the college and coming here
        /// again shows the new ones. Without a college the helper's default college is named.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var player = _adapter.Player;
            _question.Text = player.College != null
                ? WizardHelper.GetImpatientStartQuestion(player.FirstName, player.College.GameDisplayName)
                : WizardHelper.GetImpatientStartQuestion(player.FirstName);

            CommandDispatcher.Instance.SendCommand(this,
                new Command
                {
                    CommandKey = CommandEnum.UpdateCommand,
                    Param = new WizardParams
                    {
                        CanBack = true,
                        CanNext = true,
                        Caption = FindResource("Caption") as String
                    }
                });
        }
    }
}

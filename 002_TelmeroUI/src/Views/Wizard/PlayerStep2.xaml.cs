using System;
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Adapters;
using Telmero.Core.Data;

namespace Telmero.UI.Views.Wizard
{
    /// <summary>
    /// Wizard page 2: the player spreads the attribute points. Each change goes through the
    /// adapter's attribute descriptions, whose rules refuse a step the creation system does not
    /// allow, so the page only shows the values and the points left.
    /// </summary>
    public partial class PlayerStep2 : UserControl, IContainerView
    {
        CreatePlayerAdapter _adapter = new CreatePlayerAdapter();

        public PlayerStep2()
        {
            InitializeComponent();
        }

        #region IContainerView

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Home; }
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
        /// The values are written to the creation system as they change, so no command asks this
        /// page to save anything.
        /// </summary>
        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
        }

        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _attributesList.ItemsSource = _adapter.Attributes.Values;
            UpdatePoints();
            UpdateWizard();
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeValue(sender, -1);
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeValue(sender, 1);
        }

        /// <summary>
        /// The row's DataContext is its AttributeDescription; a refused step leaves its value as
        /// it was.
        /// </summary>
        private void ChangeValue(object sender, int step)
        {
            var description = ((FrameworkElement)sender).DataContext as AttributeDescription;
            if (description == null)
                return;
            description.Value += step;
            UpdatePoints();
        }

        private void UpdatePoints()
        {
            _pointsRemaining.Text = string.Format("Points remaining: {0}", _adapter.AttributePointsRemaining);
        }

        private void UpdateWizard()
        {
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

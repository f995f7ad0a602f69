/*
 * Shows the player's attributes through two child controls, _attributesList and
 * _additionalAttributes, and feeds both a parameter naming the current player. It reports no view
 * identity, state or scroll offset.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Storage;
using Telmero.UI.Views.Common;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;

namespace Telmero.UI.Views.LeftPanel
{
    /// <summary>
    /// Interaction logic for LeftPanelContentAttributes.xaml
    /// </summary>
    public partial class LeftPanelContentAttributes : UserControl, IContextView
    {
        public LeftPanelContentAttributes()
        {
            InitializeComponent();
        }

        #region IContextView Members

        /// <summary>
        /// These are fixed values and the setters ignore assignments, so the panel saves and
        /// restores no view state or scroll position.
        /// </summary>
        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.None; }
        }

        public IViewState ViewState
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public double VerticalOffset
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// The incoming param is not used. The actor is always Repository.Game.SystemObjects.Player
        /// as it stands at the time of the call.
        /// </summary>
        public void Initialize(ICommandParam param)
        {
            AttributesCommandParam attParam = new AttributesCommandParam();
            attParam.Actor = Repository.Game.SystemObjects.Player;

            _attributesList.Initialize(attParam);
            _additionalAttributes.Initialize(attParam);
        }

        /// <summary>
        /// Only UpdateView is handled; any other command key is ignored.
        /// </summary>
        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.UpdateView:
                    // The incoming Param is replaced by a fresh one naming the current player.
                    // Both children then receive the same command object with the original key.
                    AttributesCommandParam attParam = new AttributesCommandParam();
                    attParam.Actor = Repository.Game.SystemObjects.Player;

                    Command processCommand = new Command() {
                        CommandKey = command.CommandKey, 
                        Param = attParam
                    };

                    _attributesList.Process(source, processCommand);
                    _additionalAttributes.Process(source, processCommand);
                    break;
            }
        }
    }
}

/*
 * Lists one row per action, or one row per player step choice when Actions is null, inside a
 * scrolling panel, and forwards the rows' events. Load clears and rebuilds the rows and runs on
 * every Loaded event, so the rows are built from whatever properties are set at that moment. Each
 * row's Changed and WayChanged events are re-raised with this control as sender, and Load itself
 * raises Changed once at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telmero.Core.Interfaces;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Telmero.Common.View;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Confirmation
{
    public partial class ConfirmationControl : UserControl, IContextView
    {
        #region IContextView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.ConfirmationControlView; }
        }

        public IViewState ViewState { get; set; }

        public void Initialize(ICommandParam param)
        {
        }

        public void Process(IView source, ICommand command)
        {
        }

        #endregion

        /// <summary>
        /// Stored as a GridLength struct and passed by value to each row in Load, so a change
        /// affects only rows built by the next Load.
        /// </summary>
        public double CentralColumnWidth
        {
            get { return _centralWidth.Value; }
            set { _centralWidth = new GridLength(value); }
        }

        /// <summary>
        /// Always reads 0 and ignores writes.
        /// </summary>
        public double VerticalOffset
        {
            get { return 0; }
            set { }
        }

        private List<PlayerStepChoice> _confirmations = new List<PlayerStepChoice>();
        public List<PlayerStepChoice> Confirmations
        {
            get { return _confirmations; }
            set { _confirmations = value; }
        }

        /// <summary>
        /// Starts as an empty list, so the confirmation branch of Load runs only if this is
        /// explicitly set to null. An empty list produces no rows at all.
        /// </summary>
        private List<ActionEx> _actions = new List<ActionEx>();
        public List<ActionEx> Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }

        private bool _isAdditionalOptionsEnabled = false;
        public bool IsAdditionalOptionsEnabled
        {
            get { return _isAdditionalOptionsEnabled; }
            set { _isAdditionalOptionsEnabled = value; }
        }

        private GridLength _centralWidth = new GridLength(100);

        #region Events

        public event System.EventHandler Changed;

        public event WayChangedEventHandler WayChanged;

        #endregion

        public ConfirmationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Построить представление данных реакций или действий
        /// </summary>
        public void Load()
        {
            rowsPanel.Children.Clear();
            if (this.Actions != null)
            {
                // Numbering starts at 1 and goes through byte to PhaseAM to fetch each row's
                // schedule item. In the default unchecked context the byte cast wraps, so a 256th
                // action would request (PhaseAM)0.
                int actionNumber = 1;
                foreach (ActionEx action in this.Actions)
                {
                    var ctrl = new ActionControl(_centralWidth, action, _confirmations, Repository.Game.ActionScheduler.GetScheduleItem((PhaseAM)(byte)actionNumber));
                    ctrl.Changed += ctrl_Changed;
                    ctrl.WayChanged += ctrl_WayChanged;
                    // Extra options are off for every SpecialActionBaseEx except
                    // SpecialActionUseAbilitySpellEx. They are off for all rows when the control's
                    // own flag is false.
                    ctrl.IsAdditionalOptionsEnabled = this.IsAdditionalOptionsEnabled && !((action is SpecialActionBaseEx) && !(action is SpecialActionUseAbilitySpellEx));
                    rowsPanel.Children.Add(ctrl);
                    actionNumber++;
                }
            }
            else
            {
                foreach (var confirmation in _confirmations)
                {
                    // Confirmation rows use a black difficulty brush and pass no second argument
                    // to SetPlayerChoice.
                    var ctrl1 = new EffectControl(null)
                    {
                        CentralColumnWidth = _centralWidth,
                        DifficultyBrush = System.Windows.Media.Brushes.Black,
                    };
                    ctrl1.Changed += ctrl_Changed;
                    ctrl1.WayChanged += ctrl_WayChanged;
                    ctrl1.SetPlayerChoice(confirmation, null);
                    rowsPanel.Children.Add(ctrl1);
                }
            }
            // Raised even when no row has changed, so listeners see the rebuilt content.
            this.OnChanged(EventArgs.Empty);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
        }

        void ctrl_WayChanged(object sender, WayChangedEventArgs e)
        {
            // Replaces the row with this control as sender but passes the row's event args
            // unchanged.
            if (this.WayChanged != null)
                this.WayChanged(this, e);
        }

        void ctrl_Changed(object sender, System.EventArgs e)
        {
            this.OnChanged(e);
        }

        private void OnChanged(EventArgs e)
        {
            if (this.Changed != null)
                this.Changed(this, e);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer.LineUp();
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer.LineDown();
        }
    }
}

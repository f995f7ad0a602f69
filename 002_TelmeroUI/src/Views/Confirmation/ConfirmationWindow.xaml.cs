/*
 * Confirmation window for a game step. It hands the choices and actions to the _confirmations
 * control and enables _exit once the choices are resolved or a valid favor way is picked. The
 * window closes only through its two buttons, and each button records whether the step runs. On
 * close, the result goes to CommandDispatcher, and then either the executor is told the step
 * completed or the stress spent on the actions is returned. F1 to F5 store a save slot when Ctrl
 * is held and restore one otherwise, and a restore resolves the day again and reloads the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core;
using Telmero.Favor;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Wrappers;
using System.Windows.Input;
using Telmero.Storage;

namespace Telmero.UI.Views.Confirmation
{
    /// <summary>
    /// Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow
    {        
        /// <summary>
        /// Set by the button handlers before Close(). While it is false, Window_Closing cancels
        /// every close, so the title-bar close does nothing.
        /// </summary>
        private bool _allowClose = false;
        /// <summary>
        /// Records which button closed the window; Window_Closed reads it to choose between
        /// completing the step and rolling it back.
        /// </summary>
        private bool _allowExecute = false;

        public ConfirmationWindow()
        {
            InitializeComponent();
        }

        public List<PlayerStepChoice> Confirmations
        {
            get
            {
                return _confirmations.Confirmations;
            }
            set
            {
                _confirmations.Confirmations = value;
                // A null or empty list needs no resolving, so exit is enabled at once. A non-empty
                // list leaves the button as it was until a Changed event checks it again.
                if ((value == null) || (value.Count == 0))
                {
                    _exit.IsEnabled = true;
                }
            }
        }

        public List<ActionEx> Actions
        {
            get
            {
                return _confirmations.Actions;
            }
            set
            {
                _confirmations.Actions = value;
            }
        }

        public bool IsAdditionalOptionsEnabled 
        { 
            get 
            { 
                return _confirmations.IsAdditionalOptionsEnabled; 
            } 
            set 
            { 
                _confirmations.IsAdditionalOptionsEnabled = value; 
            } 
        }
        
        public IPlayerStepExecutor ConfirmationExecutor
        {
            get; 
            set;
        }      

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_allowClose;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _allowClose = true;
            _allowExecute = true;
            Close();
        }

        private void _confirmations_Changed(object sender, System.EventArgs e)
        {
            _exit.IsEnabled = GameController.IsFullyResolved(Confirmations);
        }

        private void _way_Changed(object sender, WayChangedEventArgs e)
        {
            // Exit stays disabled only for InflictReprimand with no character selected; any other
            // way, or a selected character, enables it.
            _exit.IsEnabled = ((e.IsCharacterSelected || e.Way != FavorWay.InflictReprimand) ? true : false);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Success is true only when the confirm button closed the window, and false after the
            // back button.
            CommandDispatcher.Instance.CommandResult = new CommonCommandResult { Success = _allowExecute };

            if(_allowExecute)
            {
                if(ConfirmationExecutor != null)
                {
                    ConfirmationExecutor.Completed();
                }
            }
            else
            {
                foreach(var action in Actions)
                {
                    // Cancelling returns the stress spent on each action: an action with
                    // StressBonus 2 lowers SpendedStressPoints by 2.
                    Repository.Game.StressSystem.SpendedStressPoints -= action.StressBonus;
                }
            }

        }

        private void _back_Click(object sender, RoutedEventArgs e)
        {
            _allowClose = true;
            _allowExecute = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F12:
                    // Toggles the debug flag and asks the views to refresh so the change shows at
                    // once.
                    if (DebugInfo.ShowDebugInfo)
                    {
                        DebugInfo.ShowDebugInfo = false;
                    }
                    else
                    {
                        DebugInfo.ShowDebugInfo = true;
                    }
                    
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.RefreshView));
                    break;

                case Key.F1:
                case Key.F2:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                    {
                        SlotParams.SlotActionEnum action = SlotParams.SlotActionEnum.Restore;

                        // Plain F1 to F5 restores a slot; holding left or right Ctrl stores to it
                        // instead.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            action = SlotParams.SlotActionEnum.Store;
                        }

                        DoSlotAction(action, e.Key);

                        break;
                    }

            }
        }
        
        public void Update(SlotParams.SlotActionEnum action)
        {
            // After a restore, the next day is resolved again, and both lists are rebuilt before
            // the control reloads. A store only refreshes the slot display.
            if (action == SlotParams.SlotActionEnum.Restore)
            {
                GameController.ResolveNextDay();
                Confirmations = GameController.GetChoicesForResolve();
                Actions = GameController.GetActions();
                _confirmations.Load();
            }
            _slots.UpdateState();

        }

       private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _slots.Confirmation = this;
        }

        public void DoSlotAction(SlotParams.SlotActionEnum action, Key key)
        {
            // Sends a SaveSlot command carrying the action and the pressed key, then runs Update
            // once SendCommand returns.
            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.SaveSlot, new SlotParams
            {
                SlotAction = action,
                Key = key
            }));
            Update(action);
        }
    }
}

/*
 * Process-wide singleton that passes view commands to the main window registered by SetWindow and
 * tracks the current CommandEnum mode. SendCommand clears CommandResult, does nothing unless a WPF
 * Application exists, and forwards the command to the window's Process. In synchronous mode it
 * then keeps the calling thread inside dispatcher calls until IsSynchro is cleared by the handling
 * side or by the window closing. Each change of Mode raises ModeChanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Telmero.Common.View;

namespace Telmero.Common.Commands
{
    public class CommandDispatcher
    {
        private static CommandDispatcher _instance;
        
        public static CommandDispatcher Instance
        {
            get
            {
                // Lazy creation under a lock on the type, so concurrent first callers share one
                // instance.
                lock (typeof(CommandDispatcher))
                {
                    if (_instance == null)
                    {
                        _instance = new CommandDispatcher();
                    }
                }
                return _instance;
            }
        }

        private bool _isSynchro = false;
        public bool IsSynchro
        {
            get
            {
                return _isSynchro;
            }
            set
            {
                _isSynchro = value;
            }
        }

        /// <summary>
        /// Reset to null at the start of each SendCommand, so a caller only sees a result set
        /// during that send.
        /// </summary>
        public ICommandResult CommandResult { get; set; }

        private CommandEnum _mode = CommandEnum.Scheduler;
        public CommandEnum Mode 
        {
            get
            {
                return _mode;
            }
            set
            {
                // Setting the same mode again raises no event.
                if (_mode != value)
                {
                    _mode = value;
                    OnModeChanged();
                }
            }
        }

        public event EventHandler ModeChanged;

        private IMainWindow _mainWindow;

        public void SetWindow(IMainWindow mainWindow)
        {
            this._mainWindow = mainWindow;
            // Only a WPF Window gets the Closed hook; closing any other IMainWindow does not clear
            // IsSynchro.
            var w = mainWindow as Window;
            if (w != null)
            {
                w.Closed += Window_Closed;
            }
        }

        private void OnModeChanged()
        {
            if (ModeChanged != null)
            {
                ModeChanged(this, EventArgs.Empty);
            }
        }

        public void SendCommand(IView viewSource, ICommand viewCommand)
        {
            SendCommand(viewSource, viewCommand, false);
        }

        public void SendCommand(IView viewSource, ICommand viewCommand, bool synchronious)
        {
            CommandResult = null;

            // Without a WPF application nothing is processed, and a synchronous send returns at
            // once. Where WPF itself is missing (Mono) there is no application either.
            if (!IsApplicationRunning()) return;
            // IsSynchro is set before Process, so a handler that clears it while Process runs
            // keeps the wait loop below from starting.
            if (synchronious && _mainWindow != null) IsSynchro = true;

            if (_mainWindow != null)
            {
                _mainWindow.Process(viewSource, viewCommand);
            }

            if (synchronious && _mainWindow != null)
            {
                // This pumps the dispatcher at Background priority every 100 ms until the handler
                // or the window closing clears IsSynchro. With no main window set, nothing is
                // processed and a synchronous send returns at once.
                while (IsSynchro)
                {
                    _mainWindow.Dispatcher.Invoke(DispatcherPriority.Background,
                                               new ThreadStart(() =>
                                                                   {
                                                                       Thread.Sleep(100);
                                                                   }));
                }
            }
        }

        private static bool IsApplicationRunning()
        {
            try
            {
                return HasCurrentApplication();
            }
            catch (FileNotFoundException)
            {
                // A missing PresentationFramework surfaces as FileNotFoundException when
                // HasCurrentApplication is reached, and is treated as no application.
                return false;
            }
        }

        /// <summary>
        /// Only this method needs PresentationFramework, so IsApplicationRunning can catch its absence.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasCurrentApplication()
        {
            return Application.Current != null;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Releases a pending synchronous send when the window closes.
            IsSynchro = false;
        }
    }
}

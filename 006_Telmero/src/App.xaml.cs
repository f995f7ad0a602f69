/*
 * Handles application startup and crashes. At startup it gives the shared view dispatcher to the
 * environment and subscribes to domain-wide unhandled exceptions. Both crash handlers log the
 * exception, show an error message and call Shutdown.
 */
using System;
using System.Windows;
using Telmero.Core;
using System.Windows.Threading;
using System.Windows.Controls;
using Common;


namespace Telmero
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AmEnvironment.ViewDispatcher = ViewDispatcher.Instance;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            global::Common.ExceptionManager.Log(e.Exception);
            MessageManager.Error("System error occured. Application will be terminated.");
            // Marking the exception handled stops the default crash path, so the logged message
            // and Shutdown run instead.
            e.Handled = true;
            Shutdown();
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; a non-Exception value is neither logged nor
            // followed by Shutdown here.
            if (e.ExceptionObject is Exception)
            {
                global::Common.ExceptionManager.Log((Exception)e.ExceptionObject);
                MessageManager.Error("System error occured. Application will be terminated.");
                Shutdown();
            }
        }
    }
}

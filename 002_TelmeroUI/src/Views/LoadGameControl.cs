/*
 * Shows the saved games and loads the one the user picks on a BackgroundWorker, while a progress
 * bar tracks the serializer's load steps. Clicking a row's load button passes that button's
 * GameInfo to LoadGame. LoadGame builds a fresh RepositorySerializer and sets the bar's maximum
 * from it. It then starts the worker, whose DoWork runs the serializer's load. Each StepCompleted
 * event is forwarded as a progress report. When the worker finishes, the bar is hidden and a
 * LoadMenu command is sent through the shared CommandDispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Telmero.Common;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Storage;
using System.ComponentModel;
using Telmero.UI.Controls;

namespace Telmero.UI.Views
{
    /// <summary>
    /// Interaction logic for LoadGameControl.xaml
    /// </summary>
    public partial class LoadGameControl : UserControl
    {
        /// <summary>
        /// Kept in a field because LoadGame creates it on the UI thread and Worker_DoWork uses it
        /// on the worker thread.
        /// </summary>
        private RepositorySerializer _serializer;
        public bool IsLoadInProcess
        {
            get
            {
                // True from RunWorkerAsync until the worker's completion handling, which is the
                // span LoadGame refuses to start another load.
                return _worker.IsBusy; 
            }
        }

        private BackgroundWorker _worker = new BackgroundWorker();
        public LoadGameControl()
        {
            InitializeComponent();
            _worker.WorkerReportsProgress       = true;
            // Progress reports are needed for the bar. No code path cancels, so a started load
            // always runs to completion or to the error path.
            _worker.WorkerSupportsCancellation  = false;
            _worker.DoWork              += new DoWorkEventHandler(Worker_DoWork);
            _worker.ProgressChanged     += new ProgressChangedEventHandler(Worker_ProgressChanged);
            _worker.RunWorkerCompleted  += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSavedGameList();
        }

        private void UpdateSavedGameList()
        {
            // A new cache is built on each call, so the list shows whatever GetSavedGames returns
            // at the time the control loads.
            RepositoryCache.GameCache cache = new RepositoryCache.GameCache();
            _filesList.ItemsSource = cache.GetSavedGames();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            // The game to load travels in the clicked button's Tag. A sender whose Tag is not a
            // GameInfo is ignored.
            RepositoryCache.GameInfo info = (sender as Button).Tag as RepositoryCache.GameInfo;
            if (info != null)
            {
                LoadGame(info);
            }
        }

        void LoadGame(RepositoryCache.GameInfo info)
        {
            // Clicks made while a load is running are dropped silently rather than queued.
            if (!_worker.IsBusy)
            {
                _serializer = new RepositorySerializer();
                // Subscribed before the worker starts so no step is missed. Each load gets its own
                // serializer, so only the current load reports.
                _serializer.StepCompleted += Serializer_StepCompleted;
                // The maximum is a count of steps rather than 100, because the progress values
                // reported later are step counts too.
                creationProgressBar.Maximum = _serializer.GetLoadStepsCount(info);
                creationProgressBar.Visibility = Visibility.Visible;
                creationProgressBar.Value = 0;
                _worker.RunWorkerAsync(info);
            }
        }
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also reached after a failure, because Worker_DoWork catches its own exception, so
            // the LoadMenu command is sent in both cases.
            creationProgressBar.Value = creationProgressBar.Maximum;
            creationProgressBar.Visibility = Visibility.Hidden;
            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.LoadMenu));
        }
        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The field is named as a percentage but carries the serializer's StepCount here,
            // which matches the step-based maximum set in LoadGame.
            creationProgressBar.Value = e.ProgressPercentage;
        }
        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            RepositoryCache.GameInfo info = e.Argument as RepositoryCache.GameInfo;
            try
            {
                _serializer.LoadGame(info);
            }
            catch (Exception ex)
            {
                // This runs on the worker thread, so shutdown is marshalled to the UI dispatcher,
                // which owns the Application.
                global::Common.ExceptionManager.Log(ex);
                global::Common.MessageManager.Error("System error occured. Application will be terminated.");
                Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }
        }

        void Serializer_StepCompleted(object sender, EventArgs e)
        {
            // StepCompleted fires on the worker thread during LoadGame. Progress is only forwarded
            // while this worker is running.
            if (_worker.IsBusy)
            {
                RepositorySerializer ser = sender as RepositorySerializer;
                _worker.ReportProgress(ser.StepCount, null);
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Scrolling works only if the list's template has a Border named Bd whose child is a
            // ScrollViewer. Otherwise the button does nothing.
            Border border = _filesList.Template.FindName("Bd", _filesList) as Border; 
            if (border != null)
            {
                ScrollViewer f = border.Child as ScrollViewer;
                f.LineUp();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Border border = _filesList.Template.FindName("Bd", _filesList) as Border;
            if (border != null)
            {
                ScrollViewer f = border.Child as ScrollViewer;
                f.LineDown();
            }
        }
        private void _filesList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops right presses, and any press that doesn't
            // start on a TransparentImage, from reaching the list, so those clicks neither select
            // nor activate items.
            if (e.RightButton == MouseButtonState.Pressed ||
                !(e.OriginalSource is TransparentImage))
            {
                e.Handled = true;
            }
        }

    }
}

/*
 * Saves, overwrites and deletes saved games and lists them. A save runs
 * RepositorySerializer.SaveGame on a BackgroundWorker. Each serializer step raises StepCompleted,
 * which reports the serializer's StepCount as progress; the UI-thread handler writes it to a
 * progress bar whose Maximum is the step total. While a save runs, exit, create and the file list
 * are disabled, and the IsBusy checks block overwrite, delete and close. The list is reloaded from
 * the game cache on load, after each save and after each delete.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.Common.Commands;
using Telmero.Storage;
using Common;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Menu
{
    /// <summary>
    /// Interaction logic for SaveWindow.xaml
    /// </summary>
    public partial class SaveWindow : Window
    {
        /// <summary>
        /// The progress value passed on is a step count, not a percentage; the progress bar is
        /// scaled to match.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Shared with the worker thread: SaveGame creates it before RunWorkerAsync, so
        /// Worker_DoWork finds it set.
        /// </summary>
        private RepositorySerializer _serializer;

        public SaveWindow()
        {
            InitializeComponent();

            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = false;
            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSavedGameList();
        }

        private void UpdateSavedGameList()
        {
            RepositoryCache.GameCache gameCache = new RepositoryCache.GameCache();
            this._filesList.ItemsSource = gameCache.GetSavedGames();
        }

        /// <summary>
        /// The trimmed name becomes both the file name, with ".ams" added, and the display name.
        /// The description is the current time in day, short month and 12-hour clock form.
        /// </summary>
        private void CreateSaveFile_Click(object sender, RoutedEventArgs e)
        {
            string name = this._fileName.Text.Trim();
            SaveGame(string.Format("{0}.ams", name), name, DateTime.Now.ToString("d MMM hh:mm:ss"));
        }

        /// <summary>
        /// A request made while the worker is busy is dropped without notice. Otherwise a fresh
        /// serializer is subscribed, the bar is reset to 0 out of GetSaveStepsCount, and the
        /// controls are disabled before the worker starts.
        /// </summary>
        private void SaveGame(string fileName, string name, string description)
        {
            try
            {
                var gameInfo = new RepositoryCache.GameInfo
                    {
                        Location = fileName,
                        Name = name,
                        Description = description
                    };

                if (!this._worker.IsBusy)
                {
                    this._serializer = new RepositorySerializer();
                    this._serializer.StepCompleted += this.Serializer_StepCompleted;
                    this.creationProgressBar.Maximum = this._serializer.GetSaveStepsCount();
                    this.creationProgressBar.Visibility = Visibility.Visible;
                    this.creationProgressBar.Value = 0;
                    EnableControl(false);
                    this._worker.RunWorkerAsync(gameInfo);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns. Errors are logged inside DoWork and not
        /// rethrown, so this path also runs after a failed save.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.creationProgressBar.Value = this.creationProgressBar.Maximum;
                this.creationProgressBar.Visibility = Visibility.Hidden;
                UpdateSavedGameList();
                EnableControl(true);
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                this.creationProgressBar.Value = e.ProgressPercentage;
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and must not touch controls; progress reaches the UI only
        /// through ReportProgress.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                RepositoryCache.GameInfo gameInfo = e.Argument as RepositoryCache.GameInfo;
                this._serializer.SaveGame(gameInfo.Location, gameInfo.Name, gameInfo.Description);
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
            catch
            {

            }
        }    
        
        /// <summary>
        /// Called during SaveGame on the worker thread. During a delete the worker is idle, so
        /// IsBusy is false and no progress is reported.
        /// </summary>
        private void Serializer_StepCompleted(object sender,EventArgs e)
        {
            try
            {
                if (this._worker.IsBusy)
                {
                    var serializer = sender as RepositorySerializer;
                    this._worker.ReportProgress(serializer.StepCount, null);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }   

        /// <summary>
        /// With ConfirmOverwrite on, a slot whose name differs from the current game always asks
        /// first. The current game's own slot asks only if ConfirmOverwriteCurrent is also on. A
        /// null or false answer cancels. The matching entry is found by reference in the list and
        /// saved again under its own location and name with a fresh timestamp.
        /// </summary>
        private void OverwriteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this._worker.IsBusy)
                {
                    RepositoryCache.GameInfo gameInfo = (sender as Button).Tag as RepositoryCache.GameInfo;

                    bool? isConfirmed = true;

                    if (SystemVariables.AppConfiguration.ConfirmOverwrite)
                    {
                        if (Repository.Game.Info.Name != gameInfo.Name)
                        {
                            isConfirmed = ConfirmatiotioOpManager.ConfirmOperation("Are you sure you want to overwrite?");
                        }
                        else if (SystemVariables.AppConfiguration.ConfirmOverwriteCurrent)
                        {
                            isConfirmed = ConfirmatiotioOpManager.ConfirmOperation("Are you sure you want to overwrite?");
                        }
                    }

                    if (isConfirmed.HasValue && isConfirmed.Value)
                    {
                        foreach (RepositoryCache.GameInfo currentInfo in this._filesList.ItemsSource)
                        {
                            if (currentInfo == gameInfo)
                            {
                                SaveGame(currentInfo.Location, currentInfo.Name, DateTime.Now.ToString("d MMM hh:mm:ss"));
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread after confirmation; a button whose Tag is not a
        /// GameInfo does nothing.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this._worker.IsBusy)
                {
                    bool? isConfirmed = ConfirmatiotioOpManager.ConfirmOperation("Are you sure you want to delete?");

                    if (isConfirmed.HasValue && isConfirmed.Value)
                    {
                        RepositoryCache.GameInfo gameInfo = (sender as Button).Tag as RepositoryCache.GameInfo;

                        if (gameInfo != null)
                        {
                            this._serializer = new RepositorySerializer();
                            this._serializer.StepCompleted += this.Serializer_StepCompleted;
                            this._serializer.DeleteGame(gameInfo);
                            UpdateSavedGameList();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            var scroll = this._filesList.Template.FindName("scrollViewer", this._filesList) as ScrollViewer;
            if (scroll != null)
            {
                scroll.LineUp();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            var scroll = this._filesList.Template.FindName("scrollViewer", this._filesList) as ScrollViewer;
            if (scroll != null)
            {
                scroll.LineDown();
            }
        }

        /// <summary>
        /// Closes this window and sends CmdCloseGameMenu with no sender; it is ignored while a save
        /// runs.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this._worker.IsBusy)
            {
                this.Close();
                CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.CmdCloseGameMenu));
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Create is enabled only for a non-empty trimmed name without tab or any of \ / ? : * "
        /// &gt; &lt; |. For example, "save:1" is rejected because of the colon.
        /// </summary>
        private void FileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string name = this._fileName.Text.Trim();
            char[] notAllowedChars = new char[] { '\t', '\\', '/', '?', ':', '*', '"', '>', '<', '|' };

            bool isEnabled = !string.IsNullOrEmpty(name);

            if (isEnabled)
            {
                foreach (char currentChar in notAllowedChars)
                {
                    if (name.Contains(currentChar))
                    {
                        isEnabled = false;
                        break;
                    }
                }
            }

            this._createSaveFile.IsEnabled = isEnabled;
        }

        /// <summary>
        /// As a preview handler, marking the press handled stops it before the list sees it. Right
        /// presses and presses outside a TransparentImage are stopped, so clicking elsewhere in a
        /// row does not select it.
        /// </summary>
        private void _filesList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            else if (!(e.OriginalSource is TransparentImage))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Overwrite and delete live inside the file list, so disabling the list also blocks them
        /// during a save.
        /// </summary>
        private void EnableControl(bool isEnabled)
        {
            this._exitButton.IsEnabled = isEnabled;
            this._createSaveFile.IsEnabled = isEnabled;
            this._filesList.IsEnabled = isEnabled;
        }
    }
}

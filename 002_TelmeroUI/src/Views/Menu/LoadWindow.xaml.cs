using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.GameSystems;
using Telmero.Storage;
using Common;
using RepositoryCache;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Menu
{
	/// <summary>
	/// Interaction logic for LoadWindow.xaml
	/// </summary>
	public partial class LoadWindow : Window
	{
		private RepositorySerializer _serializer;
		private BackgroundWorker _worker = new BackgroundWorker();
		
		public LoadWindow()
		{
			InitializeComponent();

			// Configure the background worker.
			_worker.WorkerReportsProgress = true;
			_worker.WorkerSupportsCancellation = false;

			// Set up the background events.
			_worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
			_worker.ProgressChanged +=
				new ProgressChangedEventHandler(Worker_ProgressChanged);
			_worker.RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateSavedGameList();
		}

		private void UpdateSavedGameList()
		{
			GameCache gameCache = new GameCache();

			var files = gameCache.GetSavedGames();
			
			_filesList.ItemsSource = files;
		}
		
		private void LoadButton_Click(object sender, RoutedEventArgs e)
		{
			var info = ((Button)sender).Tag as GameInfo;
			if (info != null)
			{
				LoadGame(info);
			}
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			// A second delete or load cannot start while a load is still running in the
			// background.
			if (_worker.IsBusy) return;

			var info = ((Button)sender).Tag as GameInfo;
			if (info != null)
			{
				var confirmResult = ConfirmatiotioOpManager.ConfirmOperation("Are you sure you want to delete?");
				// Only an explicit "yes" deletes. A null result from a dismissed dialog counts as
				// "no".
				if (confirmResult.HasValue && confirmResult.Value)
				{
					// Each operation gets a fresh serializer. Serializer_StepCompleted casts the
					// sender, so progress is read from whichever instance raised the event.
					_serializer = new RepositorySerializer(); 
					_serializer.StepCompleted +=
						new EventHandler(Serializer_StepCompleted);
					_serializer.DeleteGame(info);
					// The list is rebuilt from GameCache, so the deleted entry drops out of the
					// list.
					UpdateSavedGameList();
				}
			}
		}

		private void LoadGame(GameInfo info)
		{
			if (_worker.IsBusy) return;

			// Create a new instance of the RepositorySerializer class
			// then subscribe to its StepCompleted event.
			_serializer = new RepositorySerializer();
			_serializer.StepCompleted +=
				new EventHandler(Serializer_StepCompleted);

			// Configure the progress bar to display the specified
			// number of discrete progress steps,
			// then show the progress bar.
			creationProgressBar.Maximum = _serializer.GetLoadStepsCount(info);
			creationProgressBar.Visibility = Visibility.Visible;
			creationProgressBar.Value = 0;
			// Disabling the list and exit button prevents another load, delete or close during the
			// load.
			EnableButtons(false);

			// Start the background thread.
			_worker.RunWorkerAsync(info);

		}

		private void EnableButtons(bool isEnabled)
		{
			_exitButton.IsEnabled = isEnabled;
			_filesList.IsEnabled = isEnabled;
		}

		private void Worker_RunWorkerCompleted(
			 object sender, RunWorkerCompletedEventArgs e)
		{
			// Ensure the progress bar is maximized
			// in case the serializer completed any steps
			// between the time the RepositorySerializer fired
			// its StepCompleted event and the time
			// the BackgroundWorker ran its ProgressChanged event.

			creationProgressBar.Value =	creationProgressBar.Maximum;
			creationProgressBar.Visibility = Visibility.Collapsed;
			EnableButtons(true);

			// Close the dialog box.
			Close();
			CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.SetupBindings));
			CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.FadeToTransparent));
			CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ResetClock));

		}

		private void Worker_ProgressChanged(
			 object sender, ProgressChangedEventArgs e)
		{
			creationProgressBar.Value = e.ProgressPercentage;
		}


		private void Worker_DoWork(
			 object sender, DoWorkEventArgs e)
		{
			// This runs on the worker thread before the load starts.
			MediaSystem.ClearContentPlayList();
			MediaSystem.StopPlayList(false);

			GameInfo info = e.Argument as GameInfo;

			try
			{
				_serializer.LoadGame(info);
			}
			catch (Exception exception)
			{
				ExceptionManager.Log(exception);
				MessageManager.Error("System error occured. Application will be terminated.");
				// Shutdown must run on the UI thread, so it is marshalled through the dispatcher.
				Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
				
			}
		}

		private void Serializer_StepCompleted(
			 object sender, EventArgs e)
		{
			// A delete also raises StepCompleted, but the worker is idle then. Only load steps
			// move the bar.
			if (_worker.IsBusy)
			{
				RepositorySerializer serializer =
					sender as RepositorySerializer;

				// The RepositorySerializer signaled that a step
				// was completed, report that progress has increased.
				// The UserState parameter is unused and set to null.
				_worker.ReportProgress(serializer.StepCount, null);
			}
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			// The lookup depends on the template part being named "scrollViewer". Without it, the
			// button does nothing.
			ScrollViewer v = _filesList.Template.FindName("scrollViewer", _filesList) as ScrollViewer;
			if (v != null)
			{
				v.LineUp();
			}
		}

		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			ScrollViewer v = _filesList.Template.FindName("scrollViewer", _filesList) as ScrollViewer;
			if (v != null)
			{
				v.LineDown();
			}

		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Exit is ignored while a load is running.
			if(!_worker.IsBusy)
			{
				this.Close();
				CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.FadeToTransparent));
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// if f4 and alt-button are pressed together then cancel closing 
			if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
			{
				e.Cancel = true;
			}

		}

		private void _filesList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Right clicks are swallowed, and so is any click not on a TransparentImage. Plain
			// clicks on a row never reach the list.
			if (e.RightButton == MouseButtonState.Pressed || !(e.OriginalSource is Controls.TransparentImage))
			{
				e.Handled = true;
			}
		}
	}
}

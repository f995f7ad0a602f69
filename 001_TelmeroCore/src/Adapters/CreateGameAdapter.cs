/*
 * Drives building a new game from selected mods on a background thread and reports progress to the
 * UI. The expected order is GetModList, which fills _mods for the view to tick, then
 * InitCreateGame, which builds a RepositorySerializer from the ticked mods and returns how many
 * steps it will run, then CreateGame, which starts a BackgroundWorker. On the worker thread, each
 * StepCompleted from the serializer becomes a ReportProgress call, which this adapter re-raises as
 * ProgressChanged. Completed fires when the worker ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using Common;
using Storage;

using Telmero.Core.Data;
using Telmero.Storage;
using System.Windows;

namespace Telmero.Core.Adapters
{
    public class CreateGameAdapter : ContentAdapter
    {
        /// <summary>
        /// Counts progress reports. Each one adds exactly one, so after n serializer steps it holds
        /// n, which can be compared with InitCreateGame's return value.
        /// </summary>
        int _percentProgress;

        /// <summary>
        /// Filled by GetModList. GetCheckedMods and InitCreateGame read it, so they need GetModList
        /// to have run first.
        /// </summary>
        ObservableCollection<ModDescription> _mods;

        BackgroundWorker _worker;

        RepositorySerializer _creator;

        public event ProgressChangedEventHandler ProgressChanged;

        public event EventHandler Completed;

        /// <summary>
        /// Each call builds a new collection from the game cache, so any earlier Checked states are
        /// lost.
        /// </summary>
        public ObservableCollection<ModDescription> GetModList()
        {
            RepositoryCache.GameCache cache = new RepositoryCache.GameCache();

            _mods = new ObservableCollection<ModDescription>();

            foreach (RepositoryCache.GameModInfo info in cache.GetAvaliableModList())
            {
                _mods.Add(new ModDescription()
                {
                    ModInfo = info,
                    Location = info.Location,
                    FileName = info.Info.Info.ModInfo.Name,
                    Version = info.Info.Info.ModInfo.Author,
                    Info = info.Info
                }
                );
            }

            return _mods;
        }

        /// <summary>
        /// Keeps only mods whose Checked is true; items that are null or false are skipped.
        /// </summary>
        public ModDescription[] GetCheckedMods()
        {
            List<ModDescription> mods = new List<ModDescription>();

            foreach ( ModDescription mod in _mods )
            {
                if (mod.Checked != null && mod.Checked == true)
                    mods.Add(mod);
            }

            return mods.ToArray();
        }

        /// <summary>
        /// The serializer is built here rather than in CreateGame, so the caller can size a
        /// progress display from the returned step count before work starts.
        /// </summary>
        public int InitCreateGame()
        {
            List<RepositoryCache.GameModInfo> modInfos = new List<RepositoryCache.GameModInfo>();

            foreach ( ModDescription mod in GetCheckedMods() )
            {
                modInfos.Add(mod.ModInfo);
            }

            
            _creator = new RepositorySerializer(modInfos.ToArray());
            return _creator.GetCreationStepsCount();
        }

        /// <summary>
        /// Needs InitCreateGame to have set _creator first, because the worker calls _creator
        /// directly.
        /// </summary>
        public void CreateGame()
        {
            _worker = new BackgroundWorker();
            // ReportProgress throws unless this is true, so the StepCompleted relay depends on it.
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = false;

            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.RunWorkerAsync(GetCheckedMods());
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Completed != null)
                Completed(this, new EventArgs());
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged on the thread that started it. The worker's own
        /// percentage, always 0 here, is replaced by the incremented step counter.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressChangedEventArgs(++_percentProgress, null));
            
        }

        /// <summary>
        /// Runs on a thread-pool thread. An exception is logged, shown, and then the application is
        /// shut down.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            
            try
            {
                CreateGame((ModDescription[])e.Argument);
            }
            catch (Exception exception)
            {
                ExceptionManager.Log(exception);
                MessageManager.Error("System error occured. Application will be terminated.");
                // Shutdown is marshalled to the UI dispatcher because DoWork is not on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }

            
        }

        /// <summary>
        /// Subscribes to step notifications and then runs the serializer synchronously on the
        /// worker thread.
        /// </summary>
        void CreateGame( ModDescription[] checkedMods )
        {
            
            _creator.StepCompleted += new EventHandler(_creator_StepCompleted);

            _creator.CreateGame();
             
        }

        void _creator_StepCompleted(object sender, EventArgs e)
        {
            // Only relays progress while the worker is still running.
            if (_worker.IsBusy)
                _worker.ReportProgress(0);
        }



    }
}

/*
 * Owns the game's three timers and the study start time, creates them in Initialize and persists
 * them in a fixed order. The current date is not stored here: CurrentDateTime reads and writes the
 * general timer's CurrentTime, so Initialize or LoadFromStream must run before it is used.
 * IncreaseCurrentPhase moves that date forward by one phase through DateAndTimeHelper.
 */
using System;
using Telmero.DateAndTime;
using ContentModel;
using System.IO;
using Telmero.Storage;


namespace Telmero.GameSystems {
    /// <summary>
    /// Система временных событий
    /// <remarks>Параметры времени сохраняются в модель сохранений</remarks>
    /// </summary>
    [Serializable]
    public class DateAndTimeSystem : BaseSystem {

        #region Конструктор и переменные
        private GeneralTimer _generalTimer;
        private RimbalTimer _rimbalTimer;
        private DuelTimer _duelTimer;
        /// <summary>
        /// Marks the active timer; Initialize points it at the general timer, and it is saved as
        /// its own entity reference.
        /// </summary>
        private TimerBase _currentTimer;
        private GeneralTime _studyBeginDateTime;
        #endregion

        #region Свойства

        public GeneralTime CurrentDateTime {
            // The explicit cast throws InvalidCastException if the general timer holds some other
            // kind of pointer.
            get { return (GeneralTime)_generalTimer.CurrentTime; }
            set { _generalTimer.CurrentTime = value; }
        }
        public GeneralTime StudyBeginDateTime {
            get { return _studyBeginDateTime; }
        }

        public GeneralTimer GeneralTimer{
            get{ return _generalTimer; }
        }
        public RimbalTimer RimbalTimer{
            get{ return _rimbalTimer; }
        }
        public DuelTimer DuelTimer {
            get { return _duelTimer; }
        }
        public TimerBase CurrentTimer {
            get { return _currentTimer; }
            set { _currentTimer = value; }
        }

        #endregion

        #region Публичные методы

        public override void Initialize() {
            _generalTimer = Repository.Game.RootDB.CreateAndSaveObject<GeneralTimer>();
            _rimbalTimer = Repository.Game.RootDB.CreateAndSaveObject<RimbalTimer>();
            _duelTimer = Repository.Game.RootDB.CreateAndSaveObject<DuelTimer>();
            // A fixed date built with DateAndTimeHelper.GetDate, then moved back one day by
            // AddDays with -1.
            _studyBeginDateTime = DateAndTimeHelper.AddDays(new GeneralTime(1657, DateAndTimeHelper.GetDate(MonthAM.September, DaysAM.Day45), PhaseAM.DnevPered), -1);
            CurrentTimer = _generalTimer;
            // Needs _generalTimer assigned above, because this setter writes into it.
            CurrentDateTime = new GeneralTime(_studyBeginDateTime);
        }

        public void IncreaseCurrentPhase() {
            // Always advances the general timer's date, whichever timer CurrentTimer points at.
            CurrentDateTime = DateAndTimeHelper.AddPhases(CurrentDateTime, 1);
        }

        public override void SaveToStream(Stream stream) {
            base.SaveToStream(stream);
            // The write order must match LoadFromStream exactly; the start time is written inline
            // through its own SaveToStream, not as an entity reference.
            PersistEntitySerializer.WritePersistEntity(_generalTimer, stream);
            PersistEntitySerializer.WritePersistEntity(_rimbalTimer, stream);
            PersistEntitySerializer.WritePersistEntity(_duelTimer, stream);
            PersistEntitySerializer.WritePersistEntity(_currentTimer, stream);
            _studyBeginDateTime.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);
            _generalTimer = PersistEntitySerializer.ReadPersistEntity<GeneralTimer>(stream);
            _rimbalTimer = PersistEntitySerializer.ReadPersistEntity<RimbalTimer>(stream);
            _duelTimer = PersistEntitySerializer.ReadPersistEntity<DuelTimer>(stream);
            _currentTimer = PersistEntitySerializer.ReadPersistEntity<TimerBase>(stream);
            // Rebuilds the start time as a new GeneralTime filled from the stream, matching the
            // inline write in SaveToStream.
            _studyBeginDateTime = new GeneralTime();
            _studyBeginDateTime.LoadFromStream(stream);
        }

        #endregion
    }
}

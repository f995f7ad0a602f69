using System;
using ContentModel;
using Storage;
using Telmero.Storage;

namespace Telmero.DateAndTime
{
    [Serializable]
    public class GeneralTime : TimeBasePointer
    {
        int _year;
        DateAM _date;
        PhaseAM _phase;
        int _tick;

        public GeneralTime() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralTime"/> class.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="date">The date.</param>
        /// <param name="phase">The phase.</param>
        /// <param name="tick">The tick inside the phase.</param>
        public GeneralTime(int year, DateAM date, PhaseAM phase, int tick)
        {
            _year = year;
            _date = date;
            _phase = phase;
            _tick = tick;
            this.Timer = Repository.Game.DateAndTimeSystem.GeneralTimer;
            CalculateInnerTicks();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralTime"/> class.
        /// </summary>
        /// <param name="generalTime">The general time object that will be used to initialize our instance</param>
        public GeneralTime(GeneralTime generalTime): this(generalTime.Year,generalTime.Date,generalTime.Phase,generalTime.Tick)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralTime"/> class.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="date">The date.</param>
        /// <param name="phase">The phase.</param>
        public GeneralTime(int year, DateAM date, PhaseAM phase) : this(year,date,phase,1) { }

        /// <summary>
        /// Gets the year.
        /// </summary>
        /// <value>The year.</value>
        public int Year { get { return _year; } }

        /// <summary>
        /// Gets the date type.
        /// </summary>
        /// <value>The date type.</value>
        public DateAM Date { get { return _date; } }
        /// <summary>
        /// Gets the phase of the day.
        /// </summary>
        /// <value>The phase of the day.</value>
        public PhaseAM Phase { get { return _phase; } }
        /// <summary>
        /// Gets the tick ID inside given phase.
        /// </summary>
        /// <value>The tick ID.</value>
        public int Tick { get { return _tick; } }
        /// <summary>
        /// Evaluate new general time based on n ticks ahead of common timer starts at pointer
        /// </summary>
        /// <param name="ticks">The number used as offset of calculating</param>
        /// <returns>The resulting time pointer</returns>
        public override TimeBasePointer AddTicks(int ticks)
        {
            return DateAndTimeHelper.AddTicks(this, ticks);
        }
        /// <summary>
        /// Evaluates the new time base pointer incrementing this to the given number of phases
        /// </summary>
        /// <param name="phases">The number of phases that will be added to the calculation</param>
        /// <returns>The resulting time pointer</returns>
        public override TimeBasePointer AddPhases(int phases)
        {
            return DateAndTimeHelper.AddPhases(this, phases);
        }
        /// <summary>
        /// Calculates the inner ticks illustrating the time base pointer as pure integer number used for comparison and calculations
        /// </summary>
        private void CalculateInnerTicks()
        {
            // The fields are packed into one comparable number: year times 1,000,000, plus date
            // order times 1,000, plus phase times 10, plus tick. For example year 2, date order
            // 15, phase 3 and tick 4 give 2,015,034. Ordering is correct only while the tick is
            // below 10, the phase is below 100 and the date order is below 1,000.
            TimePointer = _year * 1000000 + (int)(_date.Order * 1000) + (int)_phase * 10 + _tick;
        }

        /// <summary>
        /// Saves timePointer to stream 
        /// </summary>
        /// <param name="stream">The target stream.</param>
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_year, stream);
            // The write order is year, phase, tick, date, timer; LoadFromStream must read in
            // exactly this order.
            PersistEntitySerializer.WriteByte((byte)_phase, stream);
            PersistEntitySerializer.WriteInt32(_tick, stream);
            PersistEntitySerializer.WritePersistEntity(_date, stream);
            PersistEntitySerializer.WritePersistEntity(Timer, stream);
        }
        /// <summary>
        /// Loads timePointer from stream
        /// </summary>
        /// <param name="stream">The source stream.</param>
        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _year = PersistEntitySerializer.ReadInt32(stream);
            // The phase is stored as a single byte, so phase values must fit in 0 to 255.
            _phase = (PhaseAM)PersistEntitySerializer.ReadByte(stream);
            _tick = PersistEntitySerializer.ReadInt32(stream);
            _date = PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
            Timer = PersistEntitySerializer.ReadPersistEntity<TimerBase>(stream);
            // TimePointer is not read back but recalculated from the loaded fields, so it always
            // agrees with them.
            CalculateInnerTicks();
        }

        protected override string GetDisplayName()
        {
            return string.Format("{0} of {1} {2} {3}", Phase, Date.DayName, Date.Month, Year);
        }
    }
}

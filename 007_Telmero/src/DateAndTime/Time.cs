/*
 * Models points in time as comparable tick counts bound to a timer. TimeBasePointer holds a
 * TimerBase and an Int64 tick value; equality, hashing, ordering and ToString all read that value,
 * and both are persisted through PersistEntitySerializer. Subclasses must supply AddTicks and
 * AddPhases, because the base versions throw. RimbalTime derives its ticks from an order and a
 * round as Order * 10 + Round, recomputes them whenever either changes, and steps forward one
 * round at a time, moving to the next order after round 6. Two static helpers map the three known
 * subclasses to byte ids 1–3 and back, with 0 or null for anything else.
 */
using System;
using System.Linq;
using System.IO;
using Telmero.Storage;
using ContentModel;
using Telmero.Rimbal;

namespace Telmero.DateAndTime {
    [Serializable]
    public class TimeBasePointer : PersistEntity {
        private TimerBase _timerBase;
        /// <summary>
        /// Single comparison key: Equals, GetHashCode, CompareTo, every operator and ToString read
        /// only this value.
        /// </summary>
        private Int64 _internalTicks;

        public TimerBase Timer {
            get { return _timerBase; }
            // Protected so that only subclasses set the timer, as RimbalTime does in its
            // constructor.
            protected set { _timerBase = value; }
        }

        public Int64 TimePointer {
            get { return _internalTicks; }
            protected set { _internalTicks = value; }
        }

        /// <summary>
        /// The base throws NotImplementedException, so only subclasses that override it, such as
        /// RimbalTime, can advance a pointer.
        /// </summary>
        public virtual TimeBasePointer AddTicks(int ticks) {
            throw new NotImplementedException("Must be overriden.");
        }

        public virtual TimeBasePointer AddPhases(int phases) {
            throw new NotImplementedException("Must be overriden.");
        }

        /// <summary>
        /// Compares tick values only and does not consult the timer, unlike operator ==.
        /// </summary>
        public override bool Equals(object obj) {
            return (obj is TimeBasePointer) && this._internalTicks == ((TimeBasePointer)obj)._internalTicks;
        }

        public override int GetHashCode() {
            // Truncates the 64-bit tick count to int; pointers that are equal by Equals share a
            // hash because both use the same ticks.
            return (int)_internalTicks;
        }

        /// <summary>
        /// Reads the argument's field directly, so a null argument throws NullReferenceException.
        /// </summary>
        public int CompareTo(TimeBasePointer timePointer) {
            return _internalTicks.CompareTo(timePointer._internalTicks);
        }

        #region  Operators
        /// <summary>
        /// When both sides are non-null and share a timer (compared with TimerBase's ==), the ticks
        /// decide. Otherwise the operator falls back to reference identity: two nulls are equal,
        /// null against a pointer is not, and pointers on different timers are equal only if they
        /// are the same object.
        /// </summary>
        public static bool operator ==(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            if (!Object.ReferenceEquals(timePointer2, null) && !Object.ReferenceEquals(timePointer1, null) &&
                timePointer2._timerBase == timePointer1._timerBase)
                return timePointer1._internalTicks == timePointer2._internalTicks;
            else
                return Object.ReferenceEquals(timePointer1, timePointer2);
        }
        /// <summary>
        /// Built from the same two branches as ==, so a != b is always the negation of a == b.
        /// </summary>
        public static bool operator !=(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            if (!Object.ReferenceEquals(timePointer2, null) && !Object.ReferenceEquals(timePointer1, null) &&
                timePointer2._timerBase == timePointer1._timerBase)
                return !(timePointer1._internalTicks == timePointer2._internalTicks);
            else
                return !Object.ReferenceEquals(timePointer1, timePointer2);
        }
        /// <summary>
        /// The ordering operators compare ticks only, ignore the timer, and throw on a null
        /// operand.
        /// </summary>
        public static bool operator >(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            return timePointer1._internalTicks > timePointer2._internalTicks;
        }
        public static bool operator <(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            return timePointer1._internalTicks < timePointer2._internalTicks;
        }
        public static bool operator >=(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            return timePointer1._internalTicks >= timePointer2._internalTicks;
        }
        public static bool operator <=(TimeBasePointer timePointer1, TimeBasePointer timePointer2) {
            return timePointer1._internalTicks <= timePointer2._internalTicks;
        }
        #endregion

        #region Сериализация и десериализация
        /// <summary>
        /// Сохраняет состояние объекта в поток.
        /// </summary>
        /// <param name="stream">Поток сохранения</param>
        public override void SaveToStream(Stream stream) {
            // Writes base state, then ticks, then the timer; LoadFromStream reads them in the same
            // order, so a new field must go at the same position in both.
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt64(_internalTicks, stream);
            PersistEntitySerializer.WritePersistEntity(_timerBase, stream);
        }

        /// <summary>
        /// Загружает состояние сохранения из потока.
        /// </summary>
        /// <param name="stream">Поток чтения</param>
        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);
            _internalTicks = PersistEntitySerializer.ReadInt64(stream);
            _timerBase = PersistEntitySerializer.ReadPersistEntity<TimerBase>(stream);
        }
        #endregion

        public override string ToString() {
            return _internalTicks.ToString();
        }

        /// <summary>
        /// Maps GeneralTime to 1, RimbalTime to 2 and DuelTime to 3; null or any other type gets 0.
        /// CreateTimeByTypeId is the inverse.
        /// </summary>
        internal static byte GetTimeTypeId(TimeBasePointer date) {
            if (date is GeneralTime)
                return 1;
            else if (date is RimbalTime)
                return 2;
            else if (date is DuelTime)
                return 3;
            return 0;
        }

        /// <summary>
        /// Returns a default-constructed instance for ids 1–3, whose timer and ticks are not set,
        /// and null for any other id, including 0.
        /// </summary>
        internal static TimeBasePointer CreateTimeByTypeId(byte id) {
            if (id == 1)
                return new GeneralTime();
            else if (id == 2)
                return new RimbalTime();
            else if (id == 3)
                return new DuelTime();
            return null;
        }
    }

    /// <summary>
    /// Класс, описывающий момент таймера в рамках одной рымбалки
    /// </summary>
    [Serializable]
    public class RimbalTime : TimeBasePointer {

        #region Private fields
        /// <summary>
        /// Together these define the tick value; change them through the properties so that
        /// TimePointer stays in sync.
        /// </summary>
        private Int32 _order, _round;

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves order, round and ticks at 0 and Timer null.
        /// </summary>
        public RimbalTime() {
        }

        public RimbalTime(RimbalTime time)
            : this(time.Order, time.Round) {
        }

        /// <summary>
        /// Binds the point to the rimbal timer of Repository.Game, so that repository must already
        /// be set up. Example: order 3, round 4 gives ticks 34.
        /// </summary>
        public RimbalTime(Int32 order, Int32 round) {
            this._order = order;
            this._round = round;
            this.Timer = Repository.Game.DateAndTimeSystem.RimbalTimer;
            CalculateInternalTicks();
        }
        #endregion

        #region Properties
        public Int32 Order {
            get { return this._order; }
            set {
                this._order = value;
                CalculateInternalTicks();
            }
        }

        public Int32 Round {
            get { return this._round; }
            set {
                this._round = value;
                CalculateInternalTicks();
            }
        }

        /// <summary>
        /// Order 5 and any order above 11 are Neutral. Otherwise rounds up to 3 are Top and rounds
        /// 4 and above are Bottom; for example, order 2 round 5 is Bottom.
        /// </summary>
        public RimbalRoundType RoundType {
            get {
                if (Order == 5 || Order > 11) {
                    return RimbalRoundType.Neutral;
                } else {
                    if (Round <= 3) return RimbalRoundType.Top;
                    else return RimbalRoundType.Bottom;
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a new RimbalTime and leaves this one unchanged. It steps one round per tick, so
        /// zero or negative ticks give a copy with the same order and round. Example: order 2 round
        /// 5 plus 3 ticks passes through 2/6 and 3/1 and ends at 3/2, which is ticks 32.
        /// </summary>
        public override TimeBasePointer AddTicks(int ticks) {
            RimbalTime resultPointer = new RimbalTime(this.Order, this.Round);
            for (int i = 0; i < ticks; i++) {
                resultPointer.Increase();
            }
            return resultPointer;
        }

        /// <summary>
        /// For rimbal time one phase is treated as one tick.
        /// </summary>
        public override TimeBasePointer AddPhases(int phases) {
            return AddTicks(phases);
        }

        /// <summary>
        /// Увеличивает ход
        /// </summary>
        public void Increase() {
            this.Round += 1;
            // A round above 6 is not kept: it hands over to IncreaseOrder, which moves to round 1
            // of the next order.
            if (this.Round > 6) {
                this.IncreaseOrder();
            }
        }

        /// <summary>
        /// Public, so it can also jump to the next order from any round; the final recalculation
        /// repeats what the setters already did.
        /// </summary>
        public void IncreaseOrder() {
            this.Order += 1;
            this.Round = 1;
            CalculateInternalTicks();
        }
        #endregion

        #region Сериализация и десериализация
        /// <summary>
        /// Сохраняет состояние объекта в поток.
        /// </summary>
        /// <param name="stream">Поток сохранения</param>
        public override void SaveToStream(Stream stream) {
            // Order and round follow the base's ticks and timer. LoadFromStream sets these fields
            // directly without recomputing, so the restored ticks are the stored ones.
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_order, stream);
            PersistEntitySerializer.WriteInt32(_round, stream);
        }

        /// <summary>
        /// Загружает состояние сохранения из потока.
        /// </summary>
        /// <param name="stream">Поток чтения</param>
        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);
            _order = PersistEntitySerializer.ReadInt32(stream);
            _round = PersistEntitySerializer.ReadInt32(stream);
        }
        #endregion

        #region Private methods
        private void CalculateInternalTicks() {
            // Order stays the major key only while rounds stay below 10; RimbalTime's own stepping
            // moves to the next order after round 6.
            this.TimePointer = (this.Order * 10 + this.Round);
        }
        #endregion
    }
}

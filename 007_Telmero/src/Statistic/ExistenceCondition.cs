/*
 * Base for conditions that are created with the game's current timer, armed by Initialize with a
 * start time, and then polled: NeedCheck says whether a check is due at a given time, and Check
 * gives the result. Destroy marks a condition once and raises Destroyed for listeners. Its state,
 * including the optional start time, is saved and loaded through PersistEntitySerializer, and
 * subclasses append their own fields after calling the base methods.
 */
using System;
using System.IO;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.Storage;

namespace Telmero.Statistic
{

	/// <summary>
	/// Условие существования для конечных автоматов.
	/// </summary>
	[Serializable]
	public abstract class ExistenceCondition : PersistEntity
	{
		#region Constructor

		protected ExistenceCondition()
		{
			// Requires Repository.Game to be available at construction; LoadFromStream later
			// replaces this timer with the saved one.
			_timer = Repository.Game.DateAndTimeSystem.CurrentTimer;
		}

		#endregion Constructor

		#region Members

		protected TimerBase _timer;

		private TimeBasePointer _startDate;

		private bool _initialized;

		private ExecutionContext _context;

		private bool _destroyed;

		private StatisticFinalizer _finalizer;
		#endregion Members

		#region Properties
		/// <summary>
		/// Финализатор статистики.
		/// </summary>
		public StatisticFinalizer Finalizer
		{
			get { return _finalizer; }
			set { _finalizer = value; }
		}

		/// <summary>
		/// Контекст выполнения.
		/// </summary>
		public ExecutionContext Context
		{
			get { return _context; }
			set { _context = value; }
		}

		public virtual TimerBase Timer
		{
			get { return _timer; }
			set { _timer = value; }
		}

		/// <summary>
		/// Помечает условие на удаление.
		/// </summary>
		public virtual void Destroy()
		{
			// Repeated calls do nothing, so Destroyed fires at most once; a flag restored as true
			// from a stream also suppresses it.
			if (_destroyed)
				return;

			_destroyed = true;

			OnDestroyed();

		}

		public virtual TimeBasePointer StartDate
		{
			get { return _startDate; }

		}
		/// <summary>
		/// Если условие инициализировано или нет.
		/// </summary>
		public virtual bool Initialized
		{
			get { return _initialized; }
		}
		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Проверка выполнения условия возможна?
		/// </summary>
		/// <returns></returns>
		public virtual bool Check()
		{
			if (_destroyed)
				return false;

			return true;
		}
		/// <summary>
		/// Если условию требуется проверка.
		/// </summary>
		/// <returns></returns>
		public virtual bool NeedCheck(TimeBasePointer checkHour)
		{
			if (!_initialized)
				return false;

			// A destroyed condition is reported as due, and the base Check then returns false for
			// it.
			if (_destroyed) return true;

			// A start on the general timer counts as already reached during a duel, while a duel
			// start is never due on the general timer; other pairs are compared by time, e.g. a
			// start at hour 5 is due at hour 5 or later.
			if (StartDate.Timer is GeneralTimer && checkHour.Timer is DuelTimer)
				return true;

			if (StartDate.Timer is DuelTimer && checkHour.Timer is GeneralTimer)
				return false;

			return checkHour >= StartDate;
		}

		public virtual void Initialize(TimeBasePointer startDate)
		{

			_startDate = startDate;

			_initialized = true;

		}

		#endregion Public Methods

		/// <summary>
		/// Происходит при помечании условия к удалению.
		/// </summary>
		public event EventHandler Destroyed;

		/// <summary>
		/// Инициирует событие <see cref="Destroyed"/>.
		/// </summary>
		protected virtual void OnDestroyed()
		{
			if (Destroyed != null)
				Destroyed(this, EventArgs.Empty);
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteBoolean(_initialized, stream);
			PersistEntitySerializer.WriteBoolean(_destroyed, stream);
			PersistEntitySerializer.WritePersistEntity(_timer, stream);
			PersistEntitySerializer.WritePersistEntity(_context, stream);
			// A presence flag and a type id byte precede the start time so LoadFromStream can
			// create the matching TimeBasePointer subtype before reading it.
			bool hasStartDate = _startDate != null;
			PersistEntitySerializer.WriteBoolean(hasStartDate, stream);
			if (hasStartDate)
			{
				PersistEntitySerializer.WriteByte(TimeBasePointer.GetTimeTypeId(_startDate), stream);
				_startDate.SaveToStream(stream);
			}

		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_initialized = PersistEntitySerializer.ReadBoolean(stream);
			_destroyed = PersistEntitySerializer.ReadBoolean(stream);
			_timer = PersistEntitySerializer.ReadPersistEntity<TimerBase>(stream);
			_context = PersistEntitySerializer.ReadPersistEntity<ExecutionContext>(stream);
			if (PersistEntitySerializer.ReadBoolean(stream))
			{
				byte timeId = PersistEntitySerializer.ReadByte(stream);
				_startDate = TimeBasePointer.CreateTimeByTypeId(timeId);
				_startDate.LoadFromStream(stream);
			}

		}

	}
}

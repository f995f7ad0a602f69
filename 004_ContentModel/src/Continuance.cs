using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Schedules an adventure to follow an exit. With UseContextDate the window opens
	/// ContextDateOffset days after the exit (all zero and a passing prerequisite: at once);
	/// otherwise it runs from BeginDate to EndDate. Either may be shifted by a random variance.
	/// </summary>
	[SerializableAttribute]
	public class Continuance : PersistEntity
	{
		private Adventure		_adventure;
		private Prerequisite	_prerequisite;
		private bool			_useContextDate;
		private int				_contextDateOffset;
		private int				_contextDateDuration;
		private int				_contextDateVariance;
		private DateAM			_beginDate;
		private DateAM			_endDate;
		private int				_dateVariance;

		public virtual Adventure Adventure
		{
			get { return _adventure; }
			set { _adventure = value; }
		}

		public virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual bool UseContextDate
		{
			get { return _useContextDate; }
			set { _useContextDate = value; }
		}

		/// <summary>
		/// Days from the exit to the start of the window.
		/// </summary>
		public virtual int ContextDateOffset
		{
			get { return _contextDateOffset; }
			set { _contextDateOffset = value; }
		}

		public virtual int ContextDateDuration
		{
			get { return _contextDateDuration; }
			set { _contextDateDuration = value; }
		}

		/// <summary>
		/// Greatest number of days the context window may be moved either way.
		/// </summary>
		public virtual int ContextDateVariance
		{
			get { return _contextDateVariance; }
			set { _contextDateVariance = value; }
		}

		public virtual DateAM BeginDate
		{
			get { return _beginDate; }
			set { _beginDate = value; }
		}

		public virtual DateAM EndDate
		{
			get { return _endDate; }
			set { _endDate = value; }
		}

		/// <summary>
		/// Variance applied to BeginDate and EndDate.
		/// </summary>
		public virtual int DateVariance
		{
			get { return _dateVariance; }
			set { _dateVariance = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_adventure, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WriteBoolean(_useContextDate, stream);
			PersistEntitySerializer.WriteInt32(_contextDateOffset, stream);
			PersistEntitySerializer.WriteInt32(_contextDateDuration, stream);
			PersistEntitySerializer.WriteInt32(_contextDateVariance, stream);
			PersistEntitySerializer.WritePersistEntity(_beginDate, stream);
			PersistEntitySerializer.WritePersistEntity(_endDate, stream);
			PersistEntitySerializer.WriteInt32(_dateVariance, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_adventure				= PersistEntitySerializer.ReadPersistEntity<Adventure>(stream);
			_prerequisite			= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_useContextDate			= PersistEntitySerializer.ReadBoolean(stream);
			_contextDateOffset		= PersistEntitySerializer.ReadInt32(stream);
			_contextDateDuration	= PersistEntitySerializer.ReadInt32(stream);
			_contextDateVariance	= PersistEntitySerializer.ReadInt32(stream);
			_beginDate				= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_endDate				= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_dateVariance			= PersistEntitySerializer.ReadInt32(stream);
		}
	}
}

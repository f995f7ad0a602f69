using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// One day of the game calendar, without a year. Order places it in the year and is what
	/// dates are sorted and compared by.
	/// </summary>
	[SerializableAttribute]
	public class DateAM : PersistEntity
	{
		private MonthAM			_month;
		private DaysAM			_day;
		private DayOfWeekAM		_dayOfWeek;
		private int				_order;
		private string			_dayName;
		private string			_shortMonth;

		public	virtual MonthAM Month
		{
			get { return _month; }
			set { _month = value; }
		}

		public	virtual DaysAM Day
		{
			get { return _day; }
			set { _day = value; }
		}

		public	virtual DayOfWeekAM DayOfWeek
		{
			get { return _dayOfWeek; }
			set { _dayOfWeek = value; }
		}

		/// <summary>
		/// Position of the day in the year. GeneralTime packs it as Order * 1000, so it must stay
		/// below 1000.
		/// </summary>
		public	virtual int Order
		{
			get { return _order; }
			set { _order = value; }
		}

		public	virtual string DayName
		{
			get { return _dayName; }
			set { _dayName = value; }
		}

		/// <summary>
		/// Short month name; the clock builds its month picture's file name from it.
		/// </summary>
		public	virtual string ShortMonth
		{
			get { return _shortMonth; }
			set { _shortMonth = value; }
		}

		/// <summary>
		/// Month, day and weekday are written as single bytes, so their values must fit in 0 to
		/// 255.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_month, stream);
			PersistEntitySerializer.WriteByte((byte)_day, stream);
			PersistEntitySerializer.WriteByte((byte)_dayOfWeek, stream);
			PersistEntitySerializer.WriteInt32(_order, stream);
			PersistEntitySerializer.WriteString(_dayName, stream);
			PersistEntitySerializer.WriteString(_shortMonth, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_month		= (MonthAM)PersistEntitySerializer.ReadByte(stream);
			_day		= (DaysAM)PersistEntitySerializer.ReadByte(stream);
			_dayOfWeek	= (DayOfWeekAM)PersistEntitySerializer.ReadByte(stream);
			_order		= PersistEntitySerializer.ReadInt32(stream);
			_dayName	= PersistEntitySerializer.ReadString(stream);
			_shortMonth	= PersistEntitySerializer.ReadString(stream);
		}
	}
}

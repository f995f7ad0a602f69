using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Weather rule for one calendar date: the default weather, one exact weather type, or
	/// weighted chances, as CalendarWeatherType says.
	/// </summary>
	[SerializableAttribute]
	public class CalendarWeather : PersistEntity
	{
		private DateAM						_date;
		private CalendarWeatherType			_calendarWeatherType;
		private WeatherType					_weather;
		private IList<WeatherTypeChance>	_chances;

		public	virtual DateAM Date
		{
			get { return _date; }
			set { _date = value; }
		}

		public	virtual CalendarWeatherType CalendarWeatherType
		{
			get { return _calendarWeatherType; }
			set { _calendarWeatherType = value; }
		}

		/// <summary>
		/// The weather type used by an Exact entry.
		/// </summary>
		public	virtual WeatherType Weather
		{
			get { return _weather; }
			set { _weather = value; }
		}

		/// <summary>
		/// The weighted weather types used by a Chances entry, rolled in list order.
		/// </summary>
		public	virtual IList<WeatherTypeChance> Chances
		{
			get
			{
				if (_chances == null)
				{
					_chances = new List<WeatherTypeChance>();
				}
				return _chances;
			}
			set { _chances = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_date, stream);
			PersistEntitySerializer.WriteByte((byte)_calendarWeatherType, stream);
			PersistEntitySerializer.WritePersistEntity(_weather, stream);
			PersistEntitySerializer.WritePersistEntityList<WeatherTypeChance>(_chances, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_date					= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_calendarWeatherType	= (CalendarWeatherType)PersistEntitySerializer.ReadByte(stream);
			_weather				= PersistEntitySerializer.ReadPersistEntity<WeatherType>(stream);
			_chances				= PersistEntitySerializer.ReadPersistEntityList<WeatherTypeChance>(stream);
		}
	}
}

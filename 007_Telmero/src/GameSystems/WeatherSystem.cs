/*
 * Picks one weather type per calendar day and remembers it, keyed by year and date with the phase
 * cleared. GetWeatherType returns a cached day if present. Otherwise it may carry yesterday's
 * weather forward, lets a matching calendar entry override or reroll it, and falls back to a
 * random weather type. SetWeatherType forces a day's weather, and the day map is saved and loaded
 * as a count followed by key and value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Telmero.DateAndTime;
using Telmero.Storage;

using ContentModel;

namespace Telmero.GameSystems
{
	[Serializable]
	public class WeatherSystem:BaseSystem
	{
		/// <summary>
		/// A draw below this keeps yesterday's weather on days with a Default or Chances calendar
		/// entry.
		/// </summary>
		[NonSerialized]
		private const double PersistWeatherThreshold = 0.15;

		private readonly Dictionary<GeneralTime, WeatherType> _weatherTypes = new Dictionary<GeneralTime, WeatherType>();

		public override void Initialize()
		{
			GetWeatherType();
		}

		public WeatherType GetWeatherType()
		{
			// The key uses only year and date with PhaseAM.None, so every call within one day hits
			// the same entry.
			GeneralTime nowDay = new GeneralTime(Repository.Game.DateAndTimeSystem.CurrentDateTime.Year, Repository.Game.DateAndTimeSystem.CurrentDateTime.Date, PhaseAM.None);
			if (_weatherTypes.ContainsKey(nowDay))
			{
				return _weatherTypes[nowDay];
			}

			WeatherType weatherType = null;
			// Starts at 1 so that, with no record for yesterday, the threshold checks below always
			// pass.
			double persistWeatherChance = 1;
			GeneralTime yesterdayTime = DateAndTimeHelper.AddDays(nowDay, -1);
			if (_weatherTypes.ContainsKey(yesterdayTime))
			{
				weatherType = _weatherTypes[yesterdayTime];
				persistWeatherChance = RandomGenerator.NextDouble();
			}

			//control calendar has greater priority
			IList<PersistEntity> calendarWeathers = Repository.GetList(typeof (CalendarWeather),
					delegate(PersistEntity entity) { return ((CalendarWeather) entity).Date.Equals(nowDay.Date); });
			// Only the first calendar entry matching today's date is used, and with no entry
			// yesterday's weather carries over unchanged.
			if (calendarWeathers.Count > 0)
			{
				CalendarWeather cw = (CalendarWeather) calendarWeathers[0];
				switch (cw.CalendarWeatherType)
				{
					case CalendarWeatherType.Default:
						if (persistWeatherChance >= PersistWeatherThreshold)
						{
							// GetDefaultWeatherType can return null, which then falls through to
							// the random pick below.
							weatherType = GetDefaultWeatherType();
						}
						break;
					case CalendarWeatherType.Exact:
						weatherType = cw.Weather;
						break;
					case CalendarWeatherType.Chances:
						if (persistWeatherChance >= PersistWeatherThreshold)
						{
							weatherType = GetRandomWeatherType(cw.Chances);
						}
						break;
				}
			}

			// Reached when there is no yesterday record and no calendar entry, or when the
			// calendar choice gave null.
			if (weatherType == null)
			{
				weatherType = RootDB.GetRandomObject(Repository.GetList(typeof (WeatherType))) as WeatherType;
			}

			// The result is cached so later calls on the same day return it without drawing again.
			_weatherTypes[nowDay] = weatherType;
			return weatherType;
		}

		public void SetWeatherType(GeneralTime dateTime, WeatherType weatherType)
		{
			if (dateTime == null)
			{
				throw new ArgumentNullException("dateTime");
			}

			// The phase is dropped so the forced value matches the key GetWeatherType looks up.
			GeneralTime onlyDate = new GeneralTime(dateTime.Year, dateTime.Date, PhaseAM.None);
			_weatherTypes[onlyDate] = weatherType;
		}

		#region ISaveLoadPersist members

		/// <summary>
		/// No base data is written here, and LoadFromStream reads none, so the two must stay in
		/// step.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			PersistEntitySerializer.WriteInt32(_weatherTypes.Count, stream);
			foreach (KeyValuePair<GeneralTime, WeatherType> wt in _weatherTypes)
			{
				wt.Key.SaveToStream(stream);
				PersistEntitySerializer.WritePersistEntity(wt.Value, stream);
			}
		}

		public override void LoadFromStream(Stream stream)
		{
			_weatherTypes.Clear();
			int wtComponentsCount = PersistEntitySerializer.ReadInt32(stream);
			for (int i = 0; i < wtComponentsCount; i++)
			{
				GeneralTime key = new GeneralTime();
				key.LoadFromStream(stream);
				_weatherTypes[key] = PersistEntitySerializer.ReadPersistEntity<WeatherType>(stream);
			}
		}

		#endregion

		private WeatherType GetDefaultWeatherType()
		{
			IList<PersistEntity> allDefaultWeatherTypes = Repository.GetList(typeof (WeatherType),
					delegate(PersistEntity entity) { return ((WeatherType) entity).IsDefault; });

			// Returns a weather only when exactly one type is flagged default; zero or several
			// give null.
			if (allDefaultWeatherTypes.Count == 1)
			{
				return (WeatherType) allDefaultWeatherTypes[0];
			}
			return null;
		}

		private WeatherType GetRandomWeatherType(IList<WeatherTypeChance> chancesList)
		{
			double randomNumber = RandomGenerator.NextDouble();
			foreach(WeatherTypeChance weatherTypeChance in chancesList)
			{
				// Chances are percentages consumed in list order. With chances 30 and 50 and a
				// draw of 0.6, 0.6 - 0.3 = 0.3 stays positive and 0.3 - 0.5 falls below zero, so
				// the second type wins. If the chances sum below 100, a high draw passes them all
				// and returns null.
				randomNumber -= weatherTypeChance.Chance / 100d;
				if (randomNumber <= 0)
				{
					return weatherTypeChance.WeatherType;
				}
			}
			return null;
		}
	}
}

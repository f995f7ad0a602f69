using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A weather type with its chance, in percent, within a calendar weather entry.
	/// </summary>
	[SerializableAttribute]
	public class WeatherTypeChance : PersistEntity
	{
		private WeatherType		_weatherType;
		private int				_chance;

		public	virtual WeatherType WeatherType
		{
			get { return _weatherType; }
			set { _weatherType = value; }
		}

		/// <summary>
		/// Percentage from 0 to 100, checked by ValueValidator.
		/// </summary>
		public	virtual int Chance
		{
			get { return _chance; }
			set { _chance = value; }
		}

		/// <summary>
		/// The chance is written as a 16-bit value.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_weatherType, stream);
			PersistEntitySerializer.WriteInt16((short)_chance, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_weatherType	= PersistEntitySerializer.ReadPersistEntity<WeatherType>(stream);
			_chance			= PersistEntitySerializer.ReadInt16(stream);
		}
	}
}

namespace Telmero.GameSystems
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Telmero.Astrology;
	using Telmero.DateAndTime;
	using Telmero.Statistic;
	using Telmero.Storage;
	using ContentModel;

	/// <summary>
	/// Система астрологии.
	/// </summary>
	[Serializable]
	public class AstrologySystem : BaseSystem
	{
		#region Константы

		/// <summary>
		/// Амплитуда кривой лунного влияния.
		/// </summary>
		[NonSerialized]
		private const double MoonCurveAmplitude = 0.375;

		/// <summary>
		/// Сдвиг кривой лунного влияния.
		/// </summary>
		[NonSerialized]
		private const double MoonCurveShift = 0.375;

		/// <summary>
		/// Период полной луны, в днях.
		/// </summary>
		[NonSerialized]
		private const double MoonCurvePeriod = 30;

		/// <summary>
		/// Амплитуда кривой непостоянства.
		/// </summary>
		[NonSerialized]
		private const double VarianceCurveAmplitude = 1;

		/// <summary>
		/// Сдвиг кривой непостоянства.
		/// </summary>
		[NonSerialized]
		private const double VarianceCurveShift = 0;

		/// <summary>
		/// Период полного колебания непостоянства.
		/// </summary>
		[NonSerialized]
		private const double VarianceCurvePeriod = 7.5;

		/// <summary>
		/// Амплитуда кривой для старших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MajorCurveAmplitude = 1;

		/// <summary>
		/// Сдвиг кривой для старших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MajorCurveShift = 0;

		/// <summary>
		/// Период кривой для старших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MajorCurvePeriod = 360;

		/// <summary>
		/// Амплитуда кривой для младших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MinorCurveAmplitude = 1;

		/// <summary>
		/// Сдвиг кривой для младших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MinorCurveShift = 0;

		/// <summary>
		/// Период кривой для младших созвездий.
		/// </summary>
		[NonSerialized]
		private const double MinorCurvePeriod = 360;

		#endregion Константы

		#region Поля класса

		/// <summary>
		/// Кривая влияния луны.
		/// </summary>
		private Curve _moonCurve;

		/// <summary>
		/// Кривая непостоянства.
		/// </summary>
		private Curve _varianceCurve;

		/// <summary>
		/// Кривые младших созвездий.
		/// </summary>
		private readonly Dictionary<Constellation, Curve> _minorConstellations = new Dictionary<Constellation, Curve>();

		/// <summary>
		/// Кривые старших созвездий.
		/// </summary>
		private readonly Dictionary<Constellation, Curve> _majorConstellations = new Dictionary<Constellation, Curve>();

		/// <summary>
		/// Смещение полнолуния 1-го дня.
		/// </summary>
		private int _moonPhase;

		/// <summary>
		/// Точность вычислений случайного шума астрологических кривых.
		/// </summary>
		[NonSerialized]
		private const int RandomCalculationAccuracy = 10000;

		/// <summary>
		/// Значения случайного затухания для созвездий в конкретный день.
		/// </summary>
		private readonly Dictionary<int, Dictionary<Constellation, double>> _randomValueOfDay =
			new Dictionary<int, Dictionary<Constellation, double>>();

		#endregion

		#region Свойства

		/// <summary>
		/// Кривая влияния луны.
		/// </summary>
		public Curve MoonCurve
		{
			get { return _moonCurve; }
			set { _moonCurve = value; }
		}

		/// <summary>
		/// Кривая непостоянства.
		/// </summary>
		public Curve VarianceCurve
		{
			get { return _varianceCurve; }
			set { _varianceCurve = value; }
		}

		/// <summary>
		/// Кривая влияния младших созвездий. Каждое младшее созвездие представлено показательной кривой
		/// с амплитудой, равной степени влияния созвездия.
		/// </summary>
		public Dictionary<Constellation, Curve> MinorConstellations
		{
			get { return _minorConstellations; }
		}

		/// <summary>
		/// Кривая влияния старших созвездий. Каждое старшее созвездие представлено показательной кривой
		/// с амплитудой, равной степени влияния созвездия.
		/// </summary>
		public Dictionary<Constellation, Curve> MajorConstellations
		{
			get { return _majorConstellations; }
		}

		#endregion Свойства

		#region Методы, переопределяемые из базового класса

		public override void Initialize()
		{
			MoonCurve = Repository.Game.RootDB.CreateAndSaveObject<Curve>();
			MoonCurve.Amplitude = MoonCurveAmplitude;
			MoonCurve.Shift = MoonCurveShift;
			MoonCurve.Phase = GetStartPhase();
			// Here the period has not yet been assigned, so this uses MoonCurvePeriod rather than
			// the curve's existing Period. The result converts the phase in radians into a whole
			// number of days.
			_moonPhase = MathHelper.Round(MoonCurvePeriod * MoonCurve.Phase / (2 * Math.PI));
			MoonCurve.Period = MoonCurvePeriod;

			VarianceCurve = Repository.Game.RootDB.CreateAndSaveObject<Curve>();
			VarianceCurve.Amplitude = VarianceCurveAmplitude;
			VarianceCurve.Shift = VarianceCurveShift;
			VarianceCurve.Phase = 0;
			VarianceCurve.Period = VarianceCurvePeriod;

			// Создаем кривые созвездий
			System.Collections.ICollection constellations = Repository.GetList(typeof(Constellation));

			foreach (var entity in constellations)
			{
				if (entity is Constellation)
				{
					AddConstellationCurve((Constellation)entity);
				}
			}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_moonCurve, stream);
			PersistEntitySerializer.WritePersistEntity(_varianceCurve, stream);
			PersistEntitySerializer.WriteDictionary(_minorConstellations, stream);
			PersistEntitySerializer.WriteDictionary(_majorConstellations, stream);
			// Each stored day is written as its key and count, followed by constellation-value
			// pairs. LoadFromStream reads back in this same order.
			PersistEntitySerializer.WriteInt32(_moonPhase, stream);
			PersistEntitySerializer.WriteInt32(_randomValueOfDay.Count, stream);
			foreach (KeyValuePair<int, Dictionary<Constellation, double>> pair in _randomValueOfDay)
			{
				PersistEntitySerializer.WriteInt32(pair.Key, stream);
				PersistEntitySerializer.WriteInt32(pair.Value.Count, stream);
				foreach (KeyValuePair<Constellation, double> constellationPair in pair.Value)
				{
					PersistEntitySerializer.WritePersistEntity(constellationPair.Key, stream);
					PersistEntitySerializer.WriteDouble(constellationPair.Value, stream);
				}
			}
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_moonCurve = PersistEntitySerializer.ReadPersistEntity<Curve>(stream);
			_varianceCurve = PersistEntitySerializer.ReadPersistEntity<Curve>(stream);
			// The dictionaries are read-only fields, so they are filled in place.
			PersistEntitySerializer.ReadDictionary(_minorConstellations, stream);
			PersistEntitySerializer.ReadDictionary(_majorConstellations, stream);
			_moonPhase = PersistEntitySerializer.ReadInt32(stream);
			// The cache is cleared first so entries from an earlier game do not mix with the
			// loaded ones.
			_randomValueOfDay.Clear();
			int randomValueOfDayCount = PersistEntitySerializer.ReadInt32(stream);
			for (int i = 0; i < randomValueOfDayCount; i++)
			{
				int day = PersistEntitySerializer.ReadInt32(stream);
				Dictionary<Constellation, double> dictionary = new Dictionary<Constellation, double>();
				_randomValueOfDay[day] = dictionary;
				int valueCount = PersistEntitySerializer.ReadInt32(stream);
				for (int j = 0; j < valueCount; j++)
				{
					Constellation constellation = PersistEntitySerializer.ReadPersistEntity<Constellation>(stream);
					double value = PersistEntitySerializer.ReadDouble(stream);
					dictionary[constellation] = value;
				}
			}
		}

		#endregion Методы, переопределяемые из базового класса

		#region Открытые методы класса

		/// <summary>
		/// Выполняет действие системы, связанное с типом Astrology.
		/// </summary>
		/// <param name="initiator">Инициатор действия.</param>
		/// <param name="magnitude">Количество баллов, которые будут учитываться при выполнении действия.</param>
		/// <param name="condition">Причина по которой выполняется действие.</param>
		/// <returns></returns>
		public SystemExecutionResult AstrologyExecute(Character initiator, int magnitude, ExistenceCondition condition)
		{
			// Major constellations are applied before minor ones. Every dominant constellation
			// grants its abilities, ties included.
			ExecuteConstellationAbility(initiator, magnitude, condition, GetDominantMajorConstellations());
			ExecuteConstellationAbility(initiator, magnitude, condition, GetDominantMinorConstellations());
			return SystemExecutionResult.Success;
		}

		/// <summary>
		/// Возвращает все созвездия, находящиеся в максимуме в текущую игровую дату 
		/// (если их несколько - возвращает все).
		/// </summary>
		public List<Constellation> GetDominantConstellations()
		{
			List<Constellation> dominantConstellations = new List<Constellation>();
			dominantConstellations.AddRange(GetDominantMinorConstellations());
			dominantConstellations.AddRange(GetDominantMajorConstellations());
			
			return dominantConstellations;
		}

		/// <summary>
		/// Возвращает старшие созвездия, находящиеся в максимуме в текущую игровую дату (если их несколько — возвращает все).
		/// </summary>
		public List<Constellation> GetDominantMajorConstellations()
		{
			return GetDominantMajorConstellations(Repository.Game.DateAndTimeSystem.CurrentDateTime);
		}

		/// <summary>
		/// Возвращает старшие созвездия, находящиеся в максимуме в игровую дату пришедшую в параметре (если их несколько — возвращает все).
		/// </summary>
		public List<Constellation> GetDominantMajorConstellations(GeneralTime dateTime)
		{
			return GetDominantConstellations(dateTime, MajorConstellations);
		}

		/// <summary>
		/// Возвращает младшие созвездия, находящиеся в максимуме в текущую игровую дату (если их несколько — возвращает все).
		/// </summary>
		public List<Constellation> GetDominantMinorConstellations()
		{
			return GetDominantMinorConstellations(Repository.Game.DateAndTimeSystem.CurrentDateTime);
		}

		/// <summary>
		/// Возвращает младшие созвездия, находящиеся в максимуме в игровую дату пришедшую в параметре (если их несколько — возвращает все).
		/// </summary>
		public List<Constellation> GetDominantMinorConstellations(GeneralTime dateTime)
		{
			return GetDominantConstellations(dateTime, MinorConstellations);
		}

		/// <summary>
		/// Возвращает фазу луны в текущую игровую дату.
		/// </summary>
		public MoonPhase GetMoonPhase(GeneralTime dateTime)
		{
			int dayIndex = DateAndTimeHelper.GetDayIndex(dateTime);
			dayIndex -= _moonPhase;
			// This casts the period to an integer, 30. C# remainder keeps the sign of the
			// dividend, so the period is added and the remainder taken again, which keeps days
			// before _moonPhase in the range 0 to 29.
			int dayOfPeriod = (dayIndex % (int)(MoonCurve.Period) + (int)(MoonCurve.Period)) % (int)(MoonCurve.Period);

			// The day ranges split the 30-day cycle: new on days 0 to 2, waxing on days 3 to 14,
			// full on days 15 to 17, waning on days 18 to 29.
			if (dayOfPeriod >= 0 && dayOfPeriod <= 1)
			{
				return MoonPhase.NewFirst;
			}
			if (dayOfPeriod == 2)
			{
				return MoonPhase.NewSecond;
			}
			if (dayOfPeriod >= 3 && dayOfPeriod <= 6)
			{
				return MoonPhase.RiseFirstQuarter;
			}
			if (dayOfPeriod >= 7 && dayOfPeriod <= 10)
			{
				return MoonPhase.RiseHalf;
			}
			if (dayOfPeriod >= 11 && dayOfPeriod <= 14)
			{
				return MoonPhase.RiseSecondQuarter;
			}
			if (dayOfPeriod >= 15 && dayOfPeriod <= 17)
			{
				return MoonPhase.Full;
			}
			if (dayOfPeriod >= 18 && dayOfPeriod <= 21)
			{
				return MoonPhase.WaneFirstQuarter;
			}
			if (dayOfPeriod >= 22 && dayOfPeriod <= 25)
			{
				return MoonPhase.WaneHalf;
			}
			if (dayOfPeriod >= 26 && dayOfPeriod <= 29)
			{
				return MoonPhase.WaneSecondQuarter;
			}

			return MoonPhase.Full;
		}

		#endregion Открытые методы класса

		#region Закрытые методы класса

		/// <summary>
		/// Исполняет талант старшего\младшего созвездия.
		/// </summary>
		/// <param name="initiator">Инициатор действия.</param>
		/// <param name="effectMagnitude">Количество баллов, которые будут учитываться при выполнении действия.</param>
		/// <param name="condition">Причина по которой выполняется действие.</param>
		/// <param name="constellations">Список созвездий.</param>
		private void ExecuteConstellationAbility(PersistEntity initiator, int effectMagnitude, ExistenceCondition condition, IEnumerable<Constellation> constellations)
		{
			if (initiator == null)
			{
				return;
			}

			foreach (Constellation constellation in constellations)
			{
				foreach (ConstellationAbility ability in constellation.Abilities)
				{
					// Only abilities whose threshold is at most the magnitude are granted. For
					// example, magnitude 3 grants abilities with thresholds 0 to 3.
					if (ability.Threshold <= effectMagnitude)
					{
						Repository.Game.StatisticSystem.GetEntityStatistic(initiator).AddValue(StatisticKey.Abilities, condition, ability.Ability);
						// Automatic abilities are also added as persistent, beyond the statistic
						// entry.
						if (ability.Ability.IsAutomatic)
						{
							Repository.Game.AbilitySystem.AddPersistentAbilityToStatistic(initiator, condition, ability.Ability);
						}
					}
				}
			}
		}

		/// <summary>
		/// Добавляет показательную кривую, представляющую созвездие.
		/// </summary>
		/// <param name="constellation">Созвездие</param>
		private void AddConstellationCurve(Constellation constellation)
		{
			if (constellation.ConstellationType == ConstellationType.Major)
			{
				Curve minorCurve = Repository.Game.RootDB.CreateAndSaveObject<Curve>();
				minorCurve.Amplitude = MajorCurveAmplitude;
				minorCurve.Shift = MajorCurveShift;
				minorCurve.Phase = GetStartPhase();
				minorCurve.Period = MajorCurvePeriod;
				MajorConstellations.Add(constellation, minorCurve);
			}
			else if (constellation.ConstellationType == ConstellationType.Minor)
			{
				Curve minorCurve = Repository.Game.RootDB.CreateAndSaveObject<Curve>();
				minorCurve.Amplitude = MinorCurveAmplitude;
				minorCurve.Shift = MinorCurveShift;
				minorCurve.Phase = GetStartPhase();
				minorCurve.Period = MinorCurvePeriod;
				MinorConstellations.Add(constellation, minorCurve);
			}
		}

		/// <summary>
		/// Возвращает созвездия, находящиеся в максимуме в игровую дату пришедшую в параметре (если их несколько - возвращает все).
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="constellationCurves"></param>
		/// <returns></returns>
		private List<Constellation> GetDominantConstellations(GeneralTime dateTime, IDictionary<Constellation, Curve> constellationCurves)
		{
			int dayIndex = DateAndTimeHelper.GetDayIndex(dateTime);

			// Curves hold each constellation's value, plus random noise that is cached per day.
			// Every constellation equal to the maximum is returned, and an empty dictionary
			// returns an empty list.
			double maxValue = double.MinValue;
			Dictionary<Constellation, double> values = new Dictionary<Constellation, double>();
			foreach (Constellation constellation in constellationCurves.Keys)
			{
				values[constellation] = constellationCurves[constellation].GetDeflection(dayIndex) +
				                        GetRandomValueOfDay(dayIndex, constellation);
				if (values[constellation] > maxValue)
				{
					maxValue = values[constellation];
				}
			}

			List<Constellation> constellations = new List<Constellation>();
			foreach (Constellation constellation in constellationCurves.Keys)
			{
				// Exact double equality is used for ties. It works because each value is computed
				// once and stored in values.
				if (values[constellation] == maxValue)
				{
					constellations.Add(constellation);
				}
			}
			return constellations;
		}

		/// <summary>
		/// Возвращает случайное значение непостоянства в указанный день.
		/// </summary>
		/// <param name="dayIndex">Игровой день</param>
		/// <param name="constellation">Созвездие</param>
		/// <returns>Случайное значение непостоянства в указанный день</returns>
		private double GetRandomValueOfDay(int dayIndex, Constellation constellation)
		{
			// The noise is generated once per day and constellation and then cached, so repeated
			// queries for the same day agree. The cache is saved and loaded with the system.
			if (!_randomValueOfDay.ContainsKey(dayIndex))
			{
				_randomValueOfDay[dayIndex] = new Dictionary<Constellation, double>();
			}

			if (!_randomValueOfDay[dayIndex].ContainsKey(constellation))
			{
				// The variance curve's phase is re-randomized before each new value, so only the
				// sign of its deflection is kept as the noise direction. The magnitude is a random
				// integer from 0 up to 10000 times the moon's deflection, divided by 10000. For
				// example, a deflection of 0.5 gives a value from 0 to 0.5 in steps of 0.0001.
				VarianceCurve.Phase = GetStartPhase();
				_randomValueOfDay[dayIndex][constellation] = Math.Sign(VarianceCurve.GetDeflection(dayIndex)) *
				                                             (double)RandomGenerator.Next((int)(RandomCalculationAccuracy * MoonCurve.GetDeflection(dayIndex) + 1)) / RandomCalculationAccuracy;
			}

			return _randomValueOfDay[dayIndex][constellation];
		}

		/// <summary>
		/// Возвращает случайную стартовую фазу для астрологической кривой.
		/// </summary>
		/// <returns>Случайная стартовая фаза для астрологической кривой</returns>
		private double GetStartPhase()
		{
			// The result is a whole number of degrees from 0 to 359, converted to radians.
			return RandomGenerator.Next(360) * Math.PI / 180;
		}

		#endregion Закрытые методы класса
	}
}

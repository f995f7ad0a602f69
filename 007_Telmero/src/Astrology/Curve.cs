/*
 * Models a cosine wave y = Amplitude·cos(2πx / Period + Phase) + Shift and persists its four
 * parameters after the base entity data. The parameterless constructor gives a unit wave:
 * amplitude 1, no shift or phase, period 1.
 */
using System;
using System.IO;


namespace Telmero.Astrology
{
	[Serializable]
	public class Curve : ContentModel.PersistEntity
	{
		private double _amplitude;
		private double _shift;
		private double _phase;
		private double _period;

		public Curve() : this(1.0, 0.0, 0.0, 1.0) { }

		public Curve(double amplitude, double shift, double phase, double period)
		{
			Amplitude = amplitude;
			Shift = shift;
			Phase = phase;
			Period = period;
		}

		public double Amplitude
		{
			get { return _amplitude; }
			set { _amplitude = value; }
		}
		public double Shift
		{
			get { return _shift; }
			set { _shift = value; }
		}
		public double Phase
		{
			get { return _phase; }
			set { _phase = value; }
		}
		public double Period
		{
			get { return _period; }
			set
			{
				// Period is a divisor in GetDeflection, so zero is rejected here. LoadFromStream
				// assigns the field directly and does not pass through this check.
				if (value == 0) { throw new Exception("Period cannot be 0"); }
				_period = value;
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			ContentModel.PersistEntitySerializer.WriteDouble(_amplitude, stream);
			ContentModel.PersistEntitySerializer.WriteDouble(_shift, stream);
			ContentModel.PersistEntitySerializer.WriteDouble(_phase, stream);
			// The four doubles must be read back in this same order by LoadFromStream.
			ContentModel.PersistEntitySerializer.WriteDouble(_period, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_amplitude = ContentModel.PersistEntitySerializer.ReadDouble(stream);
			_shift = ContentModel.PersistEntitySerializer.ReadDouble(stream);
			_phase = ContentModel.PersistEntitySerializer.ReadDouble(stream);
			_period = ContentModel.PersistEntitySerializer.ReadDouble(stream);
		}

		public double GetDeflection(double x)
		{
			// Example: amplitude 2, shift 1, phase 0, period 4 at x = 1 gives 2·cos(π/2) + 1 = 1.
			// At x = 0 it gives 2·1 + 1 = 3.
			return Amplitude * Math.Cos((2 * Math.PI * x) / Period + Phase) + Shift;
		}
	}
}

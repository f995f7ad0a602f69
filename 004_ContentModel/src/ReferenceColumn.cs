using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// Column of a reference table: the effects to pick from at one magnitude.
	/// </summary>
	[SerializableAttribute]
	public class ReferenceColumn : PersistEntity
	{
		private int				_magnitude;
		private IList<Effect>	_effects;

		public	virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public	virtual IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				// Destroyed effects are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<Effect>(_effects);
			}
			set { _effects = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_magnitude		= PersistEntitySerializer.ReadInt32(stream);
			_effects		= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}
	}
}

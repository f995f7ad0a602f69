/*
 * Ties a list of effects to one DateAM and streams both, date first and list second, in the order
 * LoadFromStream reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Effects that the deus ex machina runs on one calendar date, every year.
	/// </summary>
	[SerializableAttribute]
	public class CalendarEffect : PersistEntity
	{
		private DateAM			_date;
		private IList<Effect>	_effects;

		public	virtual DateAM Date
		{
			get { return _date; }
			set { _date = value; }
		}

		public	virtual IList<Effect> Effects
		{
			get
			{
				// Reading Effects when the list was never set or loaded creates and keeps an empty
				// list, so callers can add to it without a null check.
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_date, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_date		= PersistEntitySerializer.ReadPersistEntity<DateAM>(stream);
			_effects	= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}
	}
}

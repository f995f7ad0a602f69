using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An adventure that either complicates an exit (IsComplication) or, when not flagged, is a
	/// random event played once per game. Its Benefits are applied when it has been played.
	/// </summary>
	[SerializableAttribute]
	public class Complication : Adventure
	{
		private bool				_isComplication;
		private IList<Effect>		_benefits;

		public virtual bool IsComplication
		{
			get { return _isComplication; }
			set { _isComplication = value; }
		}

		public virtual IList<Effect> Benefits
		{
			get
			{
				if (_benefits == null)
				{
					_benefits = new List<Effect>();
				}
				return _benefits;
			}
			set { _benefits = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteBoolean(_isComplication, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_benefits, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_isComplication		= PersistEntitySerializer.ReadBoolean(stream);
			_benefits			= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}
	}
}

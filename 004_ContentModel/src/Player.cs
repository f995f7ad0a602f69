/*
 * Extends a character with a backgrounds list that is created empty on first read, and appends
 * that list to the stream after the base class data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// The character the user plays, with the backgrounds chosen at character creation.
	/// </summary>
	[SerializableAttribute]
	public class Player : Character
	{
		private IList<Background>					_backgrounds;

		public virtual IList<Background> Backgrounds
		{
			get
			{
				if (_backgrounds == null)
				{
					_backgrounds = new List<Background>();
				}
				return _backgrounds;
			}
			set { _backgrounds = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<Background>(_backgrounds, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			// Read right after the base fields, matching the order SaveToStream writes them in.
			_backgrounds = PersistEntitySerializer.ReadPersistEntityList<Background>(stream);
		}
	}
}

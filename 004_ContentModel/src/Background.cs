using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Background chosen at character creation: an ability of a background type that costs
	/// creation points (a negative cost gives points back).
	/// </summary>
	[SerializableAttribute]
	public class Background : Ability
	{
		private BackgroundType						_backgroundType;
		private int									_backgroundCost;

		public virtual BackgroundType BackgroundType
		{
			get { return _backgroundType; }
			set { _backgroundType = value; }
		}

		public virtual int BackgroundCost
		{
			get { return _backgroundCost; }
			set { _backgroundCost = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_backgroundType, stream);
			PersistEntitySerializer.WriteInt32(_backgroundCost, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_backgroundType = PersistEntitySerializer.ReadPersistEntity<BackgroundType>(stream);
			_backgroundCost = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}

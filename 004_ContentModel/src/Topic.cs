using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A research topic: a skill that is studied at a given location.
	/// </summary>
	[SerializableAttribute]
	public class Topic : Skill
	{
		private Location			_location;

		/// <summary>
		/// Where the topic has to be studied.
		/// </summary>
		public virtual Location Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_location, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_location = PersistEntitySerializer.ReadPersistEntity<Location>(stream);
		}
	}
}

using System;

namespace Storage.Publish
{
	/// <summary>
	/// The info file of a published content set: what content it is and the publisher's version.
	/// A mod carries the Guid of the official content it is built on, and its own ModInfo.
	/// </summary>
	[Serializable]
	public class PublishInfo
	{
		public PublishContentInfo Info { get; set; }

		public Version Version { get; set; }

		/// <summary>
		/// How many entities and how many resource files the set holds; a new game counts its
		/// progress steps by them.
		/// </summary>
		public int ObjectsCount { get; set; }

		public int ResourceCount { get; set; }
	}

	[Serializable]
	public class PublishContentInfo
	{
		public Guid Guid { get; set; }

		public string Name { get; set; }

		public ModInfo ModInfo { get; set; }
	}

	[Serializable]
	public class ModInfo
	{
		public Guid Guid { get; set; }

		public string Name { get; set; }

		public string Author { get; set; }
	}
}

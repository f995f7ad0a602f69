namespace Storage.Publish
{
	/// <summary>
	/// Names of the files and folders of a published content set (official content, a mod, the
	/// game's cache or a save).
	/// </summary>
	public class BasePublicator
	{
		public const string InfoFileName = "info.bin";
		public const string HeaderFileName = "header.bin";
		public const string DataFileName = "data.bin";
		public const string StringCacheIndexFileName = "strings.idx";
		public const string StringCacheFileName = "strings.dat";
		public const string ResourcesDirectoryName = "Resources";
	}
}

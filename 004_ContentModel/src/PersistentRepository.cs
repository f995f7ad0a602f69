using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// The objects being read or written and the settings of the serializer: where references
	/// are resolved, whether texts go to the string cache and where large objects are kept.
	/// </summary>
	public static class PersistentRepository
	{
		public static Dictionary<Guid, PersistEntity> Objects { get; set; }

		public static FileDictionary StringCache { get; set; }

		/// <summary>
		/// Texts are read from, and left out of the stream for, the string cache.
		/// </summary>
		public static bool UseStringCache { get; set; }

		/// <summary>
		/// Texts are written into the string cache while serializing.
		/// </summary>
		public static bool SaveStringCache { get; set; }

		/// <summary>
		/// Single objects (info files, manifests) are written with the binary formatter.
		/// </summary>
		public static bool SerializeToFormatter { get; set; }

		public static bool SerializeLargeObjects { get; set; }

		public static bool UseFileForLargeObjects { get; set; }

		public static string LargeObjectFolderName { get; set; }

		public static PersistEntity GetObject(Guid guid)
		{
			PersistEntity entity;
			if (Objects != null && Objects.TryGetValue(guid, out entity))
			{
				return entity;
			}
			return null;
		}
	}
}

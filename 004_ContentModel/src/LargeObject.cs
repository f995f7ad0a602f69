using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Stores the bytes of a large object (a picture, a sound) in the data stream or in a file of
	/// its own, as PersistentRepository's large-object settings say.
	/// </summary>
	public static class LargeObject
	{
		/// <summary>
		/// Writes a flag telling whether the bytes follow in the stream.
		/// </summary>
		public static void Write(Guid guid, byte[] content, Stream stream)
		{
			bool inStream = PersistentRepository.SerializeLargeObjects;
			PersistEntitySerializer.WriteBoolean(inStream, stream);
			if (inStream)
			{
				PersistEntitySerializer.WriteInt32(content == null ? -1 : content.Length, stream);
				if (content != null)
				{
					stream.Write(content, 0, content.Length);
				}
			}
			else if (PersistentRepository.UseFileForLargeObjects && content != null)
			{
				string fileName = GetFileName(guid);
				if (fileName != null && !File.Exists(fileName))
				{
					File.WriteAllBytes(fileName, content);
				}
			}
		}

		/// <summary>
		/// Returns whether the bytes were in the stream; when they were not, they are read from
		/// the file on first use.
		/// </summary>
		public static bool Read(Stream stream, out byte[] content)
		{
			content = null;
			if (!PersistEntitySerializer.ReadBoolean(stream))
			{
				return false;
			}
			int length = PersistEntitySerializer.ReadInt32(stream);
			if (length >= 0)
			{
				content = PersistEntitySerializer.ReadBytes(stream, length);
			}
			return true;
		}

		public static byte[] ReadFile(Guid guid)
		{
			string fileName = GetFileName(guid);
			if (fileName == null || !File.Exists(fileName))
			{
				return null;
			}
			return File.ReadAllBytes(fileName);
		}

		private static string GetFileName(Guid guid)
		{
			if (string.IsNullOrEmpty(PersistentRepository.LargeObjectFolderName))
			{
				return null;
			}
			return Path.Combine(PersistentRepository.LargeObjectFolderName, guid.ToString("N"));
		}
	}
}

/*
 * Encodes values and entity references in a fixed binary layout with no names or type tags, so
 * readers must call Read methods in exactly the order writers called Write methods. Numbers go
 * through BitConverter in the machine's byte order. Strings and lists carry an Int32 length first,
 * with -1 for null. References are Guids resolved through PersistentRepository.GetObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentModel
{
	/// <summary>
	/// Writes and reads the fields of persisted entities in a fixed binary form. An entity that is
	/// referenced is written as its Guid and read back as the object of that Guid in
	/// PersistentRepository.Objects, so an entity referenced twice comes back as one object.
	/// Dictionaries take PersistEntity, Int32 and Guid keys and values.
	/// </summary>
	public static class PersistEntitySerializer
	{
		#region Values

		public static void WriteByte(byte value, Stream stream)
		{
			stream.WriteByte(value);
		}

		public static byte ReadByte(Stream stream)
		{
			// Stream.ReadByte returns -1 at the end of the stream. Throwing there keeps a
			// truncated stream from reading as byte 255 after the cast.
			int value = stream.ReadByte();
			if (value < 0)
			{
				throw new EndOfStreamException();
			}
			return (byte)value;
		}

		public static void WriteBoolean(bool value, Stream stream)
		{
			WriteByte(value ? (byte)1 : (byte)0, stream);
		}

		public static bool ReadBoolean(Stream stream)
		{
			// Any nonzero byte reads as true, not only the 1 that WriteBoolean writes.
			return ReadByte(stream) != 0;
		}

		public static void WriteInt16(short value, Stream stream)
		{
			WriteBytes(BitConverter.GetBytes(value), stream);
		}

		public static short ReadInt16(Stream stream)
		{
			// Each Read takes a fixed width (2, 4, 8 or 16 bytes) matching what GetBytes or
			// ToByteArray produce, since nothing marks where a value ends.
			return BitConverter.ToInt16(ReadBytes(stream, 2), 0);
		}

		public static void WriteInt32(int value, Stream stream)
		{
			WriteBytes(BitConverter.GetBytes(value), stream);
		}

		public static int ReadInt32(Stream stream)
		{
			return BitConverter.ToInt32(ReadBytes(stream, 4), 0);
		}

		public static void WriteInt64(long value, Stream stream)
		{
			WriteBytes(BitConverter.GetBytes(value), stream);
		}

		public static long ReadInt64(Stream stream)
		{
			return BitConverter.ToInt64(ReadBytes(stream, 8), 0);
		}

		public static void WriteDouble(double value, Stream stream)
		{
			WriteBytes(BitConverter.GetBytes(value), stream);
		}

		public static double ReadDouble(Stream stream)
		{
			return BitConverter.ToDouble(ReadBytes(stream, 8), 0);
		}

		public static void WriteGuid(Guid value, Stream stream)
		{
			WriteBytes(value.ToByteArray(), stream);
		}

		public static Guid ReadGuid(Stream stream)
		{
			return new Guid(ReadBytes(stream, 16));
		}

		/// <summary>
		/// A null string is written as length -1, so null and empty both survive.
		/// </summary>
		public static void WriteString(string value, Stream stream)
		{
			// The length counts UTF-8 bytes, not characters. For example, "abc" is Int32 3 plus
			// three bytes, seven in all. The empty string is 0 with no bytes, and null is -1.
			if (value == null)
			{
				WriteInt32(-1, stream);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			WriteInt32(bytes.Length, stream);
			WriteBytes(bytes, stream);
		}

		public static string ReadString(Stream stream)
		{
			int length = ReadInt32(stream);
			// Any negative length reads as null. A length of 0 reads an empty array, which gives
			// the empty string.
			if (length < 0)
			{
				return null;
			}
			return Encoding.UTF8.GetString(ReadBytes(stream, length));
		}

		public static void WriteGuidList(IList<Guid> values, Stream stream)
		{
			if (values == null)
			{
				WriteInt32(-1, stream);
				return;
			}
			WriteInt32(values.Count, stream);
			foreach (Guid value in values)
			{
				WriteGuid(value, stream);
			}
		}

		public static List<Guid> ReadGuidList(Stream stream)
		{
			int count = ReadInt32(stream);
			if (count < 0)
			{
				return null;
			}
			List<Guid> result = new List<Guid>(count);
			for (int i = 0; i < count; i++)
			{
				result.Add(ReadGuid(stream));
			}
			return result;
		}

		#endregion

		#region Entities

		/// <summary>
		/// Writes the reference only: Guid.Empty stands for null.
		/// </summary>
		public static void WritePersistEntity(PersistEntity entity, Stream stream)
		{
			// Only the Guid is written, never the entity's fields. An entity whose Guid is
			// Guid.Empty is written exactly like null and reads back as null.
			WriteGuid(entity == null ? Guid.Empty : entity.Guid, stream);
		}

		public static T ReadPersistEntity<T>(Stream stream) where T : class
		{
			Guid guid = ReadGuid(stream);
			if (guid == Guid.Empty)
			{
				return null;
			}
			// Returns null when Objects is null, when the Guid is unknown, or when the object is
			// not a T, since the as cast does not throw.
			return PersistentRepository.GetObject(guid) as T;
		}

		public static void WritePersistEntityList<T>(IEnumerable<T> entities, Stream stream) where T : PersistEntity
		{
			if (entities == null)
			{
				WriteInt32(-1, stream);
				return;
			}
			// Copying enumerates the source once, so the count written first matches the
			// references that follow.
			List<T> list = new List<T>(entities);
			WriteInt32(list.Count, stream);
			foreach (T entity in list)
			{
				WritePersistEntity(entity, stream);
			}
		}

		public static List<T> ReadPersistEntityList<T>(Stream stream) where T : class
		{
			int count = ReadInt32(stream);
			if (count < 0)
			{
				return null;
			}
			List<T> result = new List<T>(count);
			for (int i = 0; i < count; i++)
			{
				// Unresolved references are skipped, so three Guids with one unknown give a list
				// of two.
				T entity = ReadPersistEntity<T>(stream);
				if (entity != null)
				{
					result.Add(entity);
				}
			}
			return result;
		}

		#endregion

		#region Dictionaries

		public static void WriteDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, Stream stream)
		{
			WriteInt32(dictionary.Count, stream);
			foreach (KeyValuePair<TKey, TValue> pair in dictionary)
			{
				WriteItem(pair.Key, stream);
				WriteItem(pair.Value, stream);
			}
		}

		/// <summary>
		/// Fills the given dictionary; a pair whose key no longer resolves to an entity is left out.
		/// </summary>
		public static void ReadDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, Stream stream)
		{
			int count = ReadInt32(stream);
			for (int i = 0; i < count; i++)
			{
				object key = ReadItem(typeof(TKey), stream);
				object value = ReadItem(typeof(TValue), stream);
				// The key and value are both read before this check, which keeps the stream
				// aligned when the pair is dropped. A repeated key overwrites the earlier pair.
				if (key != null)
				{
					dictionary[(TKey)key] = (TValue)value;
				}
			}
		}

		public static void WriteDictionary<TKey>(IDictionary<TKey, int> dictionary, Stream stream)
		{
			WriteDictionary<TKey, int>(dictionary, stream);
		}

		public static void ReadDictionary<TKey>(IDictionary<TKey, int> dictionary, Stream stream)
		{
			ReadDictionary<TKey, int>(dictionary, stream);
		}

		public static void WriteDictionaryList<TKey, TValue>(IDictionary<TKey, List<TValue>> dictionary, Stream stream)
		{
			WriteInt32(dictionary.Count, stream);
			foreach (KeyValuePair<TKey, List<TValue>> pair in dictionary)
			{
				WriteItem(pair.Key, stream);
				// Each list carries its own count, -1 for null, so the reader knows where the next
				// key starts.
				WriteInt32(pair.Value == null ? -1 : pair.Value.Count, stream);
				if (pair.Value != null)
				{
					foreach (TValue value in pair.Value)
					{
						WriteItem(value, stream);
					}
				}
			}
		}

		public static void ReadDictionaryList<TKey, TValue>(IDictionary<TKey, List<TValue>> dictionary, Stream stream)
		{
			int count = ReadInt32(stream);
			for (int i = 0; i < count; i++)
			{
				object key = ReadItem(typeof(TKey), stream);
				int valueCount = ReadInt32(stream);
				// With a count of -1 the list stays null and the inner loop does not run. Values
				// that do not resolve are skipped.
				List<TValue> values = valueCount < 0 ? null : new List<TValue>(valueCount);
				for (int j = 0; j < valueCount; j++)
				{
					object value = ReadItem(typeof(TValue), stream);
					if (value != null)
					{
						values.Add((TValue)value);
					}
				}
				if (key != null)
				{
					dictionary[(TKey)key] = values;
				}
			}
		}

		private static void WriteItem(object item, Stream stream)
		{
			// A null item goes out as Guid.Empty. This method chooses by runtime type while
			// ReadItem chooses by declared type, so only int, Guid and PersistEntity types
			// round-trip.
			if (item == null || item is PersistEntity)
			{
				WritePersistEntity((PersistEntity)item, stream);
			}
			else if (item is int)
			{
				WriteInt32((int)item, stream);
			}
			else if (item is Guid)
			{
				WriteGuid((Guid)item, stream);
			}
			else
			{
				throw new NotSupportedException("Cannot serialize a dictionary item of type " + item.GetType());
			}
		}

		private static object ReadItem(Type type, Stream stream)
		{
			if (type == typeof(int))
			{
				return ReadInt32(stream);
			}
			if (type == typeof(Guid))
			{
				return ReadGuid(stream);
			}
			if (typeof(PersistEntity).IsAssignableFrom(type))
			{
				return ReadPersistEntity<PersistEntity>(stream);
			}
			throw new NotSupportedException("Cannot deserialize a dictionary item of type " + type);
		}

		#endregion

		private static void WriteBytes(byte[] bytes, Stream stream)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		internal static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			int offset = 0;
			// Stream.Read may return fewer bytes than asked, so this loops until count bytes are
			// in. A return of 0 means the stream ended early and throws.
			while (offset < count)
			{
				int read = stream.Read(bytes, offset, count - offset);
				if (read <= 0)
				{
					throw new EndOfStreamException();
				}
				offset += read;
			}
			return bytes;
		}
	}
}

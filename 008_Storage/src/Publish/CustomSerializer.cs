using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ContentModel;
using Common;

namespace Storage.Publish
{
	/// <summary>
	/// Reads and writes published content and saves. A single object (an info file, a manifest)
	/// goes through the binary formatter. A set of entities goes into two files: the header holds
	/// each entity's type name and Guid, the data file their bodies in the same order. All
	/// entities of the header are made and registered in PersistentRepository.Objects before any
	/// body is read, so references between them resolve whatever their order.
	/// </summary>
	public static class CustomSerializer
	{
		/// <summary>
		/// Raised after each type's entities are read or written.
		/// </summary>
		public static event EventHandler StepCompleted;

		/// <summary>
		/// The content types whose entities the game changes, and which a save therefore holds:
		/// every type of the content model.
		/// </summary>
		public static Type[] ChangeableObjectTypes
		{
			get
			{
				return typeof(PersistEntity).Assembly.GetTypes()
					.Where(p => p.Namespace == typeof(PersistEntity).Namespace && typeof(PersistEntity).IsAssignableFrom(p))
					.ToArray();
			}
		}

		#region Single objects

		public static void Serialize(object value, string fileName)
		{
			using (FileStream stream = File.Create(fileName))
			{
				new BinaryFormatter().Serialize(stream, value);
			}
		}

		public static object Deserialize(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName))
			{
				return Deserialize(stream);
			}
		}

		public static object Deserialize(Stream stream)
		{
			return new BinaryFormatter().Deserialize(stream);
		}

		#endregion

		#region Entity sets

		public static void Serialize(Dictionary<Type, List<PersistEntity>> typeObjects, string headerFileName, string dataFileName)
		{
			Serialize(typeObjects, headerFileName, dataFileName, null);
		}

		/// <summary>
		/// Writes the entities of the given types only, or of every type when types is null.
		/// </summary>
		public static void Serialize(Dictionary<Type, List<PersistEntity>> typeObjects, string headerFileName, string dataFileName, Type[] types)
		{
			using (FileStream headerStream = File.Create(headerFileName))
			using (FileStream dataStream = File.Create(dataFileName))
			{
				foreach (KeyValuePair<Type, List<PersistEntity>> pair in typeObjects)
				{
					if (types != null && !types.Contains(pair.Key))
					{
						continue;
					}
					foreach (PersistEntity entity in pair.Value)
					{
						PersistEntitySerializer.WriteString(pair.Key.FullName, headerStream);
						PersistEntitySerializer.WriteGuid(entity.Guid, headerStream);
						entity.Serialize(dataStream);
					}
					OnStepCompleted();
				}
			}
		}

		public static Dictionary<Type, List<PersistEntity>> Deserialize(string headerFileName, string dataFileName)
		{
			Dictionary<Type, List<PersistEntity>> typeObjects = new Dictionary<Type, List<PersistEntity>>();
			DeserializeSavedObjects(headerFileName, dataFileName, typeObjects);
			return typeObjects;
		}

		/// <summary>
		/// Reads entities into typeObjects: an entity whose Guid is already in
		/// PersistentRepository.Objects is read over the existing object, any other is added.
		/// </summary>
		public static void DeserializeSavedObjects(string headerFileName, string dataFileName, Dictionary<Type, List<PersistEntity>> typeObjects)
		{
			if (PersistentRepository.Objects == null)
			{
				PersistentRepository.Objects = new Dictionary<Guid, PersistEntity>();
			}

			List<PersistEntity> entities = new List<PersistEntity>();
			using (FileStream headerStream = File.OpenRead(headerFileName))
			{
				Type lastType = null;
				while (headerStream.Position < headerStream.Length)
				{
					string typeName = PersistEntitySerializer.ReadString(headerStream);
					Guid guid = PersistEntitySerializer.ReadGuid(headerStream);
					Type type = typeof(PersistEntity).Assembly.GetType(typeName, true);

					PersistEntity entity = PersistentRepository.GetObject(guid);
					if (entity == null)
					{
						entity = (PersistEntity)Activator.CreateInstance(type);
						entity.Guid = guid;
						PersistentRepository.Objects[guid] = entity;

						List<PersistEntity> list;
						if (!typeObjects.TryGetValue(type, out list))
						{
							list = new List<PersistEntity>();
							typeObjects[type] = list;
						}
						list.Add(entity);
					}
					entities.Add(entity);

					if (lastType != null && lastType != type)
					{
						OnStepCompleted();
					}
					lastType = type;
				}
			}

			using (FileStream dataStream = File.OpenRead(dataFileName))
			{
				foreach (PersistEntity entity in entities)
				{
					entity.Deserialize(dataStream);
				}
			}
			OnStepCompleted();
		}

		/// <summary>
		/// Reads the content of contentFolder and then the mod's content over it: a mod entity
		/// with the Guid of a content entity replaces its fields, any other is added. The result
		/// is written to tempFolder (header, data and the content's info file), so that the next
		/// mod can be merged over it, and returned. Large objects are kept in destinationFolder.
		/// </summary>
		public static Dictionary<Type, List<PersistEntity>> Merge(string contentFolder, string modFolder,
			string destinationFolder, bool useStringCache, string tempFolder)
		{
			PersistentRepository.Objects = new Dictionary<Guid, PersistEntity>();
			PersistentRepository.SerializeLargeObjects = false;
			PersistentRepository.UseFileForLargeObjects = true;
			PersistentRepository.LargeObjectFolderName = destinationFolder;
			PersistentRepository.UseStringCache = useStringCache;

			Dictionary<Type, List<PersistEntity>> typeObjects = Deserialize(
				Path.Combine(contentFolder, BasePublicator.HeaderFileName),
				Path.Combine(contentFolder, BasePublicator.DataFileName));

			DeserializeSavedObjects(
				Path.Combine(modFolder, BasePublicator.HeaderFileName),
				Path.Combine(modFolder, BasePublicator.DataFileName),
				typeObjects);

			FileUtils.CreateDirectory(tempFolder);
			string infoFileName = Path.Combine(tempFolder, BasePublicator.InfoFileName);
			if (!string.Equals(Path.GetFullPath(contentFolder), Path.GetFullPath(tempFolder), StringComparison.Ordinal))
			{
				File.Copy(Path.Combine(contentFolder, BasePublicator.InfoFileName), infoFileName, true);
			}
			Serialize(typeObjects,
				Path.Combine(tempFolder, BasePublicator.HeaderFileName),
				Path.Combine(tempFolder, BasePublicator.DataFileName));

			return typeObjects;
		}

		#endregion

		private static void OnStepCompleted()
		{
			if (StepCompleted != null)
			{
				StepCompleted(null, EventArgs.Empty);
			}
		}
	}
}

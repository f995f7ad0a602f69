/*
 * Builds an in-memory object store from published content, either by deserializing the official
 * content folder alone or by merging mod folders onto it. Create is the only entry point. It
 * checks the official info file, and on the mod path it checks that every mod targets the same
 * official content guid. It then fills TypeObjects from CustomSerializer and takes Objects from
 * the static PersistentRepository.Objects. Progress is reported through the static StepCompleted
 * event, raised with a null sender.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Storage.Publish;
using System.IO;
using Common;

namespace Storage.DB
{
	[Serializable]
	public class MemoryDB
	{
		#region Fields

		/// <summary>
		/// Assigned the PersistentRepository.Objects reference after each load or merge, so it
		/// points to that dictionary rather than holding a separate copy.
		/// </summary>
		protected Dictionary<Guid, PersistEntity> _objects;

		protected Dictionary<Type, List<PersistEntity>> _typeObjects;
		#endregion

		#region Events

		/// <summary>
		/// Static, so handlers receive the progress steps of every Create call until they
		/// unsubscribe.
		/// </summary>
		public static event EventHandler StepCompleted;

		#endregion

		#region Properties

		public Dictionary<Guid, PersistEntity> Objects
		{
			get	{ return _objects; }
			set	{ _objects = value; }
		}

		public Dictionary<Type, List<PersistEntity>> TypeObjects
		{
			get	{ return _typeObjects; }
			set	{ _typeObjects = value; }
		}

		#endregion
		
		#region Static constructors

		public static MemoryDB Create( string destinationFolder, string officialContentFolder,
			params string[] modFolders )
		{
			// Both paths require the official folder to contain the publish info file; otherwise
			// Create throws before any loading.
			if (!File.Exists(Path.Combine(officialContentFolder, BasePublicator.InfoFileName)))
			{
				throw new ArgumentException("Official content not defined.");
			}
			
			if ((modFolders != null) && (modFolders.Length > 0))
			{
				// Each mod's publish info must carry the same guid as the official content, or the
				// whole call fails before anything is merged.
				Guid officialGuid = GetOCGuid(officialContentFolder);
				
				for (int i = 0; i < modFolders.Length; i++)
				{
					Guid modGuid = GetOCGuid(modFolders[i]);
					
					if (officialGuid != modGuid)
					{
						throw new ArgumentException(string.Format("Impossible merge mods. The basic official content of mod '{0}' is differetces from other.", modFolders[i]));
					}
				}

				// A fresh guid-named folder per call holds the intermediate merge result between
				// successive mods.
				string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				
				MemoryDB  db = new MemoryDB();
				
				// The first mod merges onto the official folder. Each later mod merges onto
				// tempFolder, so mods apply in array order, for example official, then mod 0, then
				// mod 1.
				db.TypeObjects = CustomSerializer.Merge(officialContentFolder, modFolders[0], destinationFolder, false, tempFolder);
				db.Objects = PersistentRepository.Objects;
				
				for (int i = 1; i < modFolders.Length; i++)
				{
					db.TypeObjects = CustomSerializer.Merge(tempFolder, modFolders[i], destinationFolder, false, tempFolder);
					db.Objects = PersistentRepository.Objects;
				}

				OnStepCompleted();
				
				FileUtils.DeleteDirectory(tempFolder);
				
				return db;
			}
			else
			{
				MemoryDB db  = new MemoryDB();
				
				// The repository's static settings and its fresh object dictionary must be set
				// before Deserialize runs, because the loaded objects end up in
				// PersistentRepository.Objects.
				PersistentRepository.Objects = new Dictionary<Guid, PersistEntity>();
				PersistentRepository.SerializeLargeObjects = false;
				PersistentRepository.UseFileForLargeObjects = true;
				PersistentRepository.LargeObjectFolderName = destinationFolder;

				PersistentRepository.UseStringCache = false;
				PersistentRepository.SerializeToFormatter = true;
				PersistentRepository.SaveStringCache = true;

				// Forwards the serializer's own progress steps to StepCompleted subscribers during
				// deserialization.
				CustomSerializer.StepCompleted += new EventHandler(CustomSerializer_StepCompleted);
				
				db.TypeObjects = CustomSerializer.Deserialize(Path.Combine(officialContentFolder, BasePublicator.HeaderFileName),
					Path.Combine(officialContentFolder, BasePublicator.DataFileName));
				
				db.Objects = PersistentRepository.Objects;

				// Removing a new delegate works because delegates to the same static method
				// compare equal.
				CustomSerializer.StepCompleted -= new EventHandler(CustomSerializer_StepCompleted);

				OnStepCompleted();

				OnStepCompleted();

				return db;
			}
		}

		private static void CustomSerializer_StepCompleted(object sender, EventArgs e)
		{
			OnStepCompleted();
		}

		#endregion

		#region Auxilary method

		protected static void OnStepCompleted()
		{
			if (StepCompleted != null)
			{
				StepCompleted(null, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Deserializes the folder's publish info file and returns the content guid stored in it.
		/// </summary>
		private static Guid GetOCGuid(string folder)
		{
			PublishInfo publishInfo = (PublishInfo) CustomSerializer.Deserialize(Path.Combine(folder, BasePublicator.InfoFileName)); 
			
			return publishInfo.Info.Guid;
		}
		#endregion
	}
}

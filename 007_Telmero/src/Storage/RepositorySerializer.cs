/*
 * Creates, loads and saves a game by moving content between the official content folder, mod
 * packages, a per-game cache folder and zipped save files, then rebuilding the RootObject and its
 * RootDB in Repository. A new game builds its cache only when none exists and reuses it otherwise.
 * A load rebuilds a missing cache, reads the cached content objects, then applies the saved
 * objects and system state. A save writes info, system state, changeable type objects and live
 * game objects to a temp folder and zips it. Progress goes out through StepCompleted, throttled by
 * FireEvent with a divisor that the step-count methods set, and PersistentRepository's static
 * flags are switched for each phase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Telmero.GameSystems;
using ContentModel;
using Common;
using RepositoryCache;
using Storage.DB;
using Storage.Publish;

namespace Telmero.Storage
{
    /// <summary>
    /// This class serializes all Telmero's content and saves it with Storage.
    /// </summary>
    public class RepositorySerializer
    {
        public RepositorySerializer()
        {
            // The counter starts at zero; _delimiter stays zero until a step-count method runs, so
            // FireEvent reports nothing before that.
            _stepCount = 0;
        }

        public RepositorySerializer(GameModInfo[] modInfos)
            : this()
        {
            // Mods to include when a new game is created; null or empty means official content
            // only.
            _modInfos = modInfos;
        }

        /// <summary>
        /// Calculates count of steps for creation of a new game
        /// </summary>
        /// <returns></returns>
        public int GetCreationStepsCount()
        {
            GameEnvironment env = new GameEnvironment();
            // CreateGame reads the official content Guid from this field, so this method must run
            // before it, either directly or through GetLoadStepsCount.
            _officialPublishInfo = GameCache.GetFilePublishInfo(Path.Combine(env.OfficialContentLocation, BasePublicator.InfoFileName));

            // One raw step per persistent entity type, plus each mod's resource and object counts,
            // or two steps for official resources and objects when there are no mods.
            _maxStepCount = PersistEntityTypesGameHelper.Instance.PersistEntityTypesCount;

            if (_modInfos != null && _modInfos.Length > 0)
            {
                foreach (GameModInfo info in _modInfos)
                {
                    _maxStepCount += info.Info.ResourceCount + info.Info.ObjectsCount;
                }
            }
            else
                //official resources and objects
                _maxStepCount += 2;

            // Example: 250 raw steps give a divisor of 2 and a returned count of 125; 80 raw steps
            // keep a divisor of 1 and a count of 80.
            if (_maxStepCount < 100)
                _delimiter = 1;
            else
                _delimiter = _maxStepCount / 100;
            // The returned count is in reported steps: one StepCompleted for every _delimiter
            // FireEvent calls.
            _maxStepCount /= _delimiter;

            return _maxStepCount;
        }

        /// <summary>
        /// Calculates count of steps required for loading of saved game
        /// </summary>
        /// <param name="gameInfo"></param>
        /// <returns></returns>
        public int GetLoadStepsCount(GameInfo gameInfo)
        {
            GameCache cache = new GameCache();
            string cacheLocation = cache.GetCachePath(gameInfo);
            _maxStepCount = 0;

            // Without a cache, loading first recreates the game, so the creation estimate is
            // included; this call also fills _officialPublishInfo for that CreateGame.
            if (String.IsNullOrEmpty(cacheLocation))
                GetCreationStepsCount();

            ZipPackage package = new ZipPackage();
            // Example: with no cache, a creation estimate of 125 and 40 files in the save package,
            // the total is 125 + 40 + 8 = 173, giving a divisor of 1.
            _maxStepCount += package.GetPackageFilesCount(gameInfo.Location) 
                + 8 //deserialization steps
                ; 

            if (_maxStepCount < 100)
                _delimiter = 1;
            else
                _delimiter = _maxStepCount / 100;

            return _maxStepCount;
        }

        public int GetSaveStepsCount()
        {
            // Saving uses a fixed estimate of five steps, with every FireEvent call reported.
            _delimiter = 1;
            _maxStepCount = 5;

            return _maxStepCount;
        }

        /// <summary>
        /// Creates a new game. Deserializes all non-state info and creates RootObject instance.
        /// </summary>
        public void CreateGame()
        {
            // Writes the mod ini file if a new cache has to be created.
            CreateGame(true);
        }

        /// <summary>
        /// Creates a new game. Deserializes all non-state info and creates RootObject instance.
        /// </summary>
        public void CreateGame(bool saveModIniFile)
        {
            // Blocks on AISyncEvent while AI actions are being scheduled, so the game is not
            // rebuilt during that pass.
            if (GameController.IsScheduleAIActionsRunning)
            {
                GameController.AISyncEvent.WaitOne();
            }

            // The previous string cache is disposed and cleared so that the later null check opens
            // the one in this game's cache folder.
            if (PersistentRepository.StringCache != null)
                PersistentRepository.StringCache.Dispose();
            PersistentRepository.StringCache = null;
            GameInfo gameInfo = new GameInfo();
            // Requires _officialPublishInfo, which GetCreationStepsCount sets.
            gameInfo.OfficialContentGuid = _officialPublishInfo.Info.Guid.ToString();

            if (_modInfos != null && _modInfos.Length > 0)
            {
                foreach (GameModInfo info in _modInfos)
                {
                    gameInfo.ModsInfo.Mods.Add(info);
                    gameInfo.ModGuids.Add(info.Info.Info.ModInfo.Guid);
                }
            }

            GameCache cache = new GameCache();
            string cacheLocation = cache.GetCachePath(gameInfo);

            // An empty path means no cache exists for this gameInfo, so one is built from official
            // content and mods.
            if (String.IsNullOrEmpty(cacheLocation))
            {
                cacheLocation = cache.CreateNewCache(gameInfo, saveModIniFile);
                GameEnvironment env = new GameEnvironment();
                ZipPackage package = new ZipPackage();
                package.StepCompleted += Zip_StepCompleted;

                string officialContentLoc = env.OfficialContentLocation;
                // Official resources are copied into the cache, while each mod is unpacked to its
                // own temp folder; MemoryDB.Create reads these next to the official content, and
                // the folders are deleted afterwards.
                FileUtils.CopyDirectory(Path.Combine(env.OfficialContentLocation, BasePublicator.ResourcesDirectoryName), cacheLocation);
                FireEvent();
                List<string> unzippedMods = new List<string>();
                if (_modInfos != null && _modInfos.Length > 0)
                {
                    foreach (GameModInfo info in _modInfos)
                    {
                        string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                        unzippedMods.Add(tempFolder);

                        package.UnpackFolder(tempFolder, GCC.GetModLocation(info));
                    }
                }

                // All four handlers forward to FireEvent, so progress from the zip package,
                // database, repository and serializer goes into one counter.
                MemoryDB.StepCompleted += MemoryDB_StepCompleted;
                Repository.SystemInitialized += Repository_SystemInitialized;
                CustomSerializer.StepCompleted += CustomSerializer_StepCompleted;
                MemoryDB db = MemoryDB.Create(cacheLocation, officialContentLoc, unzippedMods.ToArray());
                FireEvent();
                PersistentRepository.StringCache = new FileDictionary(Path.Combine(cacheLocation, BasePublicator.StringCacheIndexFileName),
                                                                    Path.Combine(cacheLocation, BasePublicator.StringCacheFileName));

                // While the content type objects are written to the cache's header and data files,
                // strings go into the new string cache; the cache is then flushed and kept in use
                // with saving switched off.
                PersistentRepository.UseStringCache = true;
                PersistentRepository.SaveStringCache = true;
                PersistentRepository.SerializeToFormatter = true;
                CustomSerializer.Serialize(db.TypeObjects, 
                                    Path.Combine(cacheLocation, BasePublicator.HeaderFileName),
                                    Path.Combine(cacheLocation, BasePublicator.DataFileName));
                
                PersistentRepository.StringCache.Flush();
                PersistentRepository.UseStringCache = true;
                PersistentRepository.SaveStringCache = false;
                PersistentRepository.SerializeToFormatter = false;
                FireEvent();

                foreach (string info in unzippedMods)
                {
                    TryDeleteTempFolder(info);
                }

                FireEvent();
            }
            else
            {
                // With an existing cache the build is skipped, and FireEvent is called 330 times
                // in its place so the progress count still advances.
                for (int i = 0; i < 330; i++)
                    FireEvent();
            }

            // This is null only when the cache already existed, because the build branch leaves
            // its new string cache assigned.
            if (PersistentRepository.StringCache == null)
            {
                PersistentRepository.StringCache = new FileDictionary(Path.Combine(cacheLocation, BasePublicator.StringCacheIndexFileName),
                                                                   Path.Combine(cacheLocation, BasePublicator.StringCacheFileName));
            }

            PersistentRepository.UseStringCache = true;
            PersistentRepository.SerializeToFormatter = true;
            // Large objects are configured to use files in the cache folder.
            PersistentRepository.LargeObjectFolderName = cacheLocation;
            PersistentRepository.UseFileForLargeObjects = true;

            RootObject root = new RootObject();
            root.Info = gameInfo;
            root.GameLogicVersion = SystemVariables.GameLogicVersion;

            // The new root becomes Repository.Game before its RootDB is attached and its objects
            // are loaded.
            Repository.Game = root;

            RootDB rootDB = new RootDB();
            root.RootDB = rootDB;

            FireEvent();
            
            // PersistentRepository and the RootDB share this single dictionary, so objects
            // registered during deserialization are visible through both.
            Dictionary<Guid, PersistEntity> objects = new Dictionary<Guid, PersistEntity>();

            PersistentRepository.Objects = objects;
            rootDB.Objects = objects;

            // Content type objects are always read back from the cache files, whether they were
            // just written or already there.
            rootDB.TypeObjects = CustomSerializer.Deserialize(Path.Combine(cacheLocation, BasePublicator.HeaderFileName),
                                                              Path.Combine(cacheLocation, BasePublicator.DataFileName));

            FireEvent();

            // Runs after the type objects are loaded; LoadGameFromFolder instead calls it with
            // false before loading them.
            Repository.InitializeRootObject(root, true);

            FireEvent();

            Repository.InitializeMediaSystem(root);
        }

        public void DeleteGame(GameInfo gameInfo)
        {
            // TryDeleteFile swallows any error, so a missing or locked save file does not raise.
            TryDeleteFile(gameInfo.Location);
        }

        /// <summary>
        /// Loads the game
        /// </summary>
        /// <param name="gameInfo"></param>
        public void LoadGame(GameInfo gameInfo)
        {
            if (GameController.IsScheduleAIActionsRunning)
            {
                GameController.AISyncEvent.WaitOne();
            }

            try
            {
                if (PersistentRepository.StringCache != null)
                    PersistentRepository.StringCache.Dispose();
                PersistentRepository.StringCache = null;
                GameCache cache = new GameCache();
                string cacheLocation = cache.GetCachePath(gameInfo);

                // With no cache for this save, the game is recreated from official content and the
                // recorded mods before the saved state is applied.
                if (String.IsNullOrEmpty(cacheLocation))
                {
                    //load game official content
                    GameEnvironment env = new GameEnvironment();
                    PublishInfo officialInfo = GameCache.GetFilePublishInfo(Path.Combine(env.OfficialContentLocation, BasePublicator.InfoFileName));

                    // The save's official content Guid must match the installed content, otherwise
                    // loading stops with an exception.
                    if (officialInfo.Info.Guid.ToString() != gameInfo.OfficialContentGuid)
                        throw new Exception("Impossible to load game. Official content not found.");

                    List<GameModInfo> modInfos = new List<GameModInfo>();
                    bool saveModIniFile = true;
                    // For saves without stored mod details, each mod Guid is resolved through
                    // GCC.Hit using the save's last write time; any miss stops the load, and the
                    // mod ini file is then not written.
                    if (gameInfo.ModsInfo.Mods.Count == 0)
                    {
                        foreach (Guid modGuid in gameInfo.ModGuids)
                        {
                            GameModInfo info = GCC.Hit(gameInfo.LastWriteDateUtc, modGuid);
                            if (info == null)
                                throw new Exception("Impossible to load game. Mod not found.");

                            modInfos.Add(info);
                        }
                        saveModIniFile = false;
                    }
                    else
                    {
                        modInfos.AddRange(gameInfo.ModsInfo.Mods);
                    }

                    _modInfos = modInfos.ToArray();
                    CreateGame(saveModIniFile);
                    // The cache path is looked up again for the save's gameInfo after CreateGame
                    // has built the cache.
                    cacheLocation = cache.GetCachePath(gameInfo);
                }

                // The save archive is unpacked into a new, uniquely named temp folder, which is
                // deleted after a successful load.
                string folderName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                
                FileUtils.CreateDirectory(folderName);
                
                FireEvent();

                ZipPackage package = new ZipPackage();
                package.StepCompleted += Zip_StepCompleted;
                package.UnpackFolder(folderName, gameInfo.Location);

                LoadGameFromFolder(folderName, cacheLocation, gameInfo);

                TryDeleteTempFolder(folderName);
            }
            catch (Exception ex)
            {
                // The error is written to the console and rethrown unchanged.
                Console.WriteLine(ex);
                throw;
            }
        }

        public void SaveGame(string fileName, string name, string description)
        {
            if (GameController.IsScheduleAIActionsRunning)
            {
                GameController.AISyncEvent.WaitOne();
            }

            GameEnvironment env = new GameEnvironment();
            string folderName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            FileUtils.CreateDirectory(folderName);

            GameInfo info = Repository.Game.Info.Clone();
            // The id sequence is stored in the info so that loading can restore RootDB.IdSequence.
            info.IdSequence = Repository.Game.RootDB.IdSequence;
            info.Name = name;
            info.Description = description;

            SaveGameToFolder(folderName, info);

            string path = Path.Combine(env.UserDataLocation, fileName);

            // Any existing file with the same name is removed before packing.
            FileUtils.DeleteFile(path);

            ZipPackage package = new ZipPackage();
            package.StepCompleted += Zip_StepCompleted;
            package.PackFolder(path, folderName);
            FileInfo fileInfo = new FileInfo(path);
            long fileSize = fileInfo.Length;
            // An archive under 1000 bytes is treated as damaged: the temp folder is kept, and the
            // user is shown its path along with both log file paths.
            if (fileSize < 1000)
            {
                string logPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SystemVariables.AppName), "Telmero.log");
                string logInfoPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SystemVariables.AppName), "TelmeroInfo.log");
                MessageBox.Show(String.Format("The saved file is damaged. Please, " + 
                    "copy the files from\n\n{0}\n\nand also\n\n{1}\n{2}" + 
                    "\n\nThey are necessary for resolving the error. " 
                    + "You can use email support@mail.example to contact support.", folderName,
                    logPath, logInfoPath), "Save Game Error");
            }
            else
                TryDeleteTempFolder(folderName);
        }

        private void LoadGameFromFolder(string folderName, string cacheLocation, GameInfo info)
        {
            PersistentRepository.LargeObjectFolderName = cacheLocation;
            // Large objects are taken from files in the cache folder and are not serialized while
            // loading.
            PersistentRepository.SerializeLargeObjects = false;
            PersistentRepository.UseFileForLargeObjects = true;

            //we need string cache to load game objects
            if (PersistentRepository.StringCache == null)
            {
                PersistentRepository.StringCache = new FileDictionary(Path.Combine(cacheLocation, BasePublicator.StringCacheIndexFileName),
                                                                           Path.Combine(cacheLocation, BasePublicator.StringCacheFileName));
            }
            PersistentRepository.UseStringCache = true;
            PersistentRepository.SerializeToFormatter = true;

            //get version from manifest
            Manifest manifest = null;
            // Without Manifest.bin, GameLogicVersion is not set from the save.
            FileInfo manifestFileInfo = new FileInfo(Path.Combine(folderName, "Manifest.bin"));
            if (manifestFileInfo.Exists)
            {
                using (System.IO.Stream stream = manifestFileInfo.OpenRead())
                {
                    manifest = CustomSerializer.Deserialize(stream) as Manifest;
                }
            }

            RootObject root = new RootObject();

            if (manifest != null && manifest.Assemblies.ContainsKey("GameLogic"))
                root.GameLogicVersion = manifest.Assemblies["GameLogic"];

            Repository.Game = root;

            //initialize typeobjects to create empty PersistEntity objects
            Repository.InitializeRootObject(root, false);

            RootDB rootDB = new RootDB();
            root.RootDB = rootDB;
            // Restores the id sequence that SaveGame recorded in the info.
            rootDB.IdSequence = info.IdSequence;

            Dictionary<Guid, PersistEntity> contentObjects = new Dictionary<Guid, PersistEntity>();
            PersistentRepository.Objects = contentObjects;
            rootDB.Objects = contentObjects;

            // Cached content is read first, and the saved type objects from the save folder are
            // then applied over it.
            rootDB.TypeObjects = CustomSerializer.Deserialize(
                                                Path.Combine(cacheLocation, BasePublicator.HeaderFileName),
                                                Path.Combine(cacheLocation, BasePublicator.DataFileName));

            //insert saved objects into deserialized contentObjects
            CustomSerializer.DeserializeSavedObjects(Path.Combine(folderName, BasePublicator.HeaderFileName),
                                                    Path.Combine(folderName, BasePublicator.DataFileName),
                                                    rootDB.TypeObjects);

            FireEvent();

            //add saved objects to database
            Dictionary<Guid, PersistEntity> objects = Deserialize(contentObjects,
                Path.Combine(folderName, _gameHeaderFileName),
                Path.Combine(folderName, _gameDataFileName));

            FireEvent();

            DeserializeSystems(folderName);

            FireEvent();
            // Once system state is loaded, the saved game objects are moved out of the shared
            // content dictionary and into weak handles in GameObjects.
            rootDB.GameObjects = Transform(contentObjects, objects);

            // Statistics are updated only after all objects and systems are in place.
            root.StatisticSystem.Update();
            FireEvent();

            //save game info
            Repository.Game.Info = info;

            //initialize all contents and sound caches
            Repository.InitializeMediaSystem(root);
        }

        private void SaveGameToFolder(string folderName, GameInfo gameInfo)
        {
            ExceptionManager.Log("RS::SaveGame called.");
            // Returns before writing any file when gameInfo is null.
            if (gameInfo == null)
            {
                ExceptionManager.Log("game info is null, return.");
                return;
            }

            RootDB rootDB = Repository.Game.RootDB;

            ExceptionManager.Log("GC:Collect");
            // A full collection runs before writing; game objects held only through weak handles
            // in GameObjects may be cleared here, and Serialize then skips them.
            GC.Collect();
            ExceptionManager.Log("GC:WaitForPendingFinalizers");
            PersistentRepository.SerializeToFormatter = true;
            PersistentRepository.UseStringCache = true;
            PersistentRepository.SerializeLargeObjects = false;
            PersistentRepository.UseFileForLargeObjects = true;
            // String cache saving stays off while the files are written and is switched back on at
            // the end.
            PersistentRepository.SaveStringCache = false;

            //serialize gameinfo
            ExceptionManager.Log("serialize file - " + Path.Combine(folderName, "Mods.ini"));
            CustomSerializer.Serialize(gameInfo.ModsInfo,
                Path.Combine(folderName, "Mods.ini"));

            //serialize version
            ExceptionManager.Log("serialize file - " + Path.Combine(folderName, "Manifest.bin"));
            CustomSerializer.Serialize(SystemVariables.Manifest,
                Path.Combine(folderName, "Manifest.bin"));

            ExceptionManager.Log("serialize file - " + Path.Combine(folderName, "GameInfo.bin"));
            CustomSerializer.Serialize(gameInfo.GetSerializationData(), 
                Path.Combine(folderName, "GameInfo.bin"));

            FireEvent();
            
            ExceptionManager.Log("serialize systems:");
            // All systems share Systems.bin in GetAllSystems order, and DeserializeSystems reads
            // them back in the same order.
            SerializeSystems(folderName);

            FireEvent();
            //serialize game specific object to files
            ExceptionManager.Log("serialize type objects:");
            // Only type objects of CustomSerializer.ChangeableObjectTypes are written; loading
            // reads the rest from the cache.
            CustomSerializer.Serialize(rootDB.TypeObjects, 
                Path.Combine(folderName, BasePublicator.HeaderFileName),
                Path.Combine(folderName, BasePublicator.DataFileName),
                CustomSerializer.ChangeableObjectTypes);

            FireEvent();
            ExceptionManager.Log("serialize objects:");
            // Game objects go into their own header and data files, separate from the type object
            // files.
            Serialize(rootDB.GameObjects,
                Path.Combine(folderName, _gameHeaderFileName),
                Path.Combine(folderName, _gameDataFileName));
            FireEvent();

            PersistentRepository.SaveStringCache = true;

            //for debug purpose only
            string[] fileNames = Directory.GetFiles(folderName);
            ExceptionManager.Log("results:");
            foreach (string fileName in fileNames)
            {
                ExceptionManager.Log(fileName);
            }

            ExceptionManager.Log("RS::SaveGame exit");

        }

        // Invoke the Event
        protected virtual void OnStepCompleted()
        {
            if (StepCompleted != null)
                StepCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each system reads its state from the same stream in GetAllSystems order, which must
        /// match the order in which SerializeSystems wrote them.
        /// </summary>
        private static void DeserializeSystems(string folderName)
        {
            using (FileStream stream = File.OpenRead(
                Path.Combine(folderName, _systemsFileName)))
            {
                foreach (BaseSystem system in Repository.Game.GetAllSystems())
                {
                    system.LoadFromStream(stream);
                }
            }
        }

        private static void SerializeSystems(string folderName )
        {
            ExceptionManager.Log("serialize systems:");
            using (FileStream stream = File.Create(
                Path.Combine(folderName, _systemsFileName)))
            {
                BaseSystem[] systems = Repository.Game.GetAllSystems();
                for (int i = 0; i < systems.Length; i++)
                {
                    ExceptionManager.Log("serialize systems:" + systems[i].GetType());
                    systems[i].SaveToStream(stream);
                }
            }
        }

        /// <summary>
        /// Wraps each saved game object in a weak GCHandle and removes it from the content
        /// dictionary, which is also PersistentRepository.Objects. Example: 500 content entries
        /// plus 20 saved objects with distinct Guids yield 20 handles, with 500 entries left.
        /// </summary>
        private static Dictionary<Guid, GCHandle> Transform(Dictionary<Guid, PersistEntity> contentModelObjects,
                                                            Dictionary<Guid, PersistEntity> weakObjects)
        {
            Dictionary<Guid, GCHandle> sortedWeakObjects = new Dictionary<Guid, GCHandle>(contentModelObjects.Count);

            foreach (KeyValuePair<Guid, PersistEntity> pair in weakObjects)
            {
                sortedWeakObjects[pair.Key] = GCHandle.Alloc(pair.Value, GCHandleType.Weak);
                contentModelObjects.Remove(pair.Key);
            }

            return sortedWeakObjects;
        }

        private Dictionary<Guid, PersistEntity> Deserialize(Dictionary<Guid, PersistEntity> contentObjects,
            string headerFileName, string dataFileName)
        {
            Dictionary<Guid, PersistEntity> weakObjects = new Dictionary<Guid, PersistEntity>();
            List<PersistEntity> entities = new List<PersistEntity>();

            using (FileStream headerStream = File.OpenRead(headerFileName))
            {
                // The header is a run of records, each a type id followed by a Guid; an empty
                // instance of that type is created for each record and registered in both
                // dictionaries before any data is read.
                while (headerStream.Position != headerStream.Length)
                {
                    short typeId = PersistEntitySerializer.ReadInt16(headerStream);
                    Guid guid = PersistEntitySerializer.ReadGuid(headerStream);
                    PersistEntity entity = PersistEntityTypesGameHelper.Instance.GetObject(typeId);
                    entity.Guid = guid;

                    // A repeated Guid replaces the earlier entry in both dictionaries, yet both
                    // instances stay in entities and each reads its own data record.
                    weakObjects[guid] = entity;
                    contentObjects[guid] = entity;
                    entities.Add(entity);
                }
            }

            FireEvent();

            using (FileStream dataStream = File.OpenRead(dataFileName))
            {
                // Data records are read in header order, so the header and data files must come
                // from the same Serialize call.
                for (int i = 0; i < entities.Count; i++)
                {
                    entities[i].Deserialize(dataStream);
                }
            }

            FireEvent();

            return weakObjects;
        }

        private static void Serialize(Dictionary<Guid, GCHandle> objects,
            string headerFileName, string dataFileName)
        {
            int counter = 0;
            int copyCounter = 0;

            using (FileStream headerStream = File.Create(headerFileName))
            using (FileStream dataStream = File.Create(dataFileName))
            {
                foreach (KeyValuePair<Guid, GCHandle> pair in objects)
                {
                    counter++;
                    GCHandle handle = pair.Value;
                    
                    // Objects that have already been collected get no record; a record goes to
                    // both files or to neither, which keeps them aligned for Deserialize.
                    if (handle.Target == null)
                        continue;

                    copyCounter++;
                    
                    PersistEntity entity = pair.Value.Target as PersistEntity;
                    // Targets that are not a PersistEntity are skipped the same way.
                    if (entity == null)
                        continue;
                    
                    PersistEntitySerializer.WriteInt16(entity.ObjectTypeId, headerStream);
                    PersistEntitySerializer.WriteGuid(entity.Guid, headerStream);

                    entity.Serialize(dataStream);
                }
            }
        }

        private void TryDeleteTempFolder(string tempFolder)
        {
            // A progress step is fired after each deletion.
            FileUtils.DeleteDirectory(tempFolder);
            FireEvent();
        }

        private void TryDeleteFile(string filename)
        {
            try
            {
                // Any exception from the deletion is ignored.
                FileUtils.DeleteFile(filename);
            }
            catch
            {
                //this method doesn't need to raise exception now
            }
        }

        private void FireEvent()
        {
            // With a divisor of 2, every second call raises StepCompleted; at zero, before any
            // step-count method has run, the counter does not advance at all.
            if (_delimiter > 0)
                //count and fire event
                if ((++_stepCount % _delimiter) == 0)
                    OnStepCompleted();
        }

        /// <summary>
        /// This handler and the three below feed zip, database, repository and serializer progress
        /// into the same counter.
        /// </summary>
        void Zip_StepCompleted(object sender, EventArgs e)
        {
            FireEvent();
        }

        void MemoryDB_StepCompleted(object sender, EventArgs e)
        {
            FireEvent();
        }

        void Repository_SystemInitialized(object sender, EventArgs e)
        {
            FireEvent();
        }

        void CustomSerializer_StepCompleted(object sender, EventArgs e)
        {
            FireEvent();
        }

        private GameModInfo[] _modInfos;
        private PublishInfo _officialPublishInfo;
        /// <summary>
        /// Fixed file names inside a save folder for game objects and system state.
        /// </summary>
        private const string _gameHeaderFileName = "GameHeader.bin";
        private const string _gameDataFileName = "GameData.bin";
        private const string _systemsFileName = "Systems.bin";
        /// <summary>
        /// _maxStepCount holds the last estimate, _stepCount counts FireEvent calls, and _delimiter
        /// is how many calls make one reported step.
        /// </summary>
        private int _maxStepCount;
        private int _stepCount;
        private int _delimiter;

        /// <summary>
        /// Gives callers read and write access to the raw FireEvent count that drives the divisor
        /// check.
        /// </summary>
        public int StepCount
        {
            get { return _stepCount; }
            set { _stepCount = value; }
        }

        #region Events

        // Raised when each step in process is completed.
        public event EventHandler StepCompleted;
        #endregion
    }
}

/*
 * Manages a local cache of game information and reads saved games. The constructor makes sure a
 * Cache folder exists under the application data location. CreateNewCache adds a folder named by a
 * new Guid that holds GameInfo.bin and, optionally, Mods.ini, and GetCacheList reads those folders
 * back. GetCachePath and IsCacheExists search that list on each call, so they reflect what is on
 * disk. Saved games and publish packages are zip files, read through GetObjectFromZip, which
 * deserializes one named entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using Storage.Publish;

namespace RepositoryCache
{
    public class GameCache
    {
        #region Fields

        public const string GameInfoFileName = "GameInfo.bin";

        public const string ModsIniFileName = "Mods.ini";

        public const string Manifest = "Manifest.bin";

        const string CacheName = "Cache";
        /// <summary>
        /// Root cache folder, set once by Initialize from the constructor.
        /// </summary>
        string _cahePath;
        GameEnvironment _environment;

        #endregion

        #region Construct
        public GameCache()
        {
            Initialize();
        }

        #endregion

        #region Methods
        /// <summary>是否存在指定游戏的缓存</summary>
        /// <param name="gameInfo">游戏信息</param>
        public bool IsCacheExists(GameInfo gameInfo)
        {
            // GetCachePath returns an empty string when nothing matches, so any non-empty path
            // means a cache exists.
            var result = !string.IsNullOrEmpty(GetCachePath(gameInfo));
            return result;
        }

        /// <summary>获取缓存路径</summary>
        public string GetCachePath(GameInfo gameInfo)
        {
            // Rescans every cache folder on each call and returns the first match found by
            // AreEquals. Location points at GameInfo.bin, so its containing folder is returned.
            foreach (var item in GetCacheList())
            {
                if (item.AreEquals(gameInfo))
                {
                    return Path.GetDirectoryName(item.Location);
                }
            }
            return string.Empty;
        }

        /// <summary>获取用户保存的游戏信息</summary>
        /// <returns>游戏信息数组</returns>
        public GameInfo[] GetSavedGames()
        {
            var result = new List<GameInfo>();
            var di = new DirectoryInfo(_environment.UserDataLocation);
            // Newest save first, by last write time in UTC.
            var list = di.GetFiles("*.ams").OrderByDescending(p => p.LastWriteTimeUtc);
            foreach (var item in list)
            {
                try
                {
                    // Any file that can't be read as a game package is skipped, so one broken save
                    // doesn't stop the list.
                    var gameInfo = GetGameInfo(item.FullName);
                    gameInfo.LastWriteDateUtc = item.LastWriteTimeUtc;
                    gameInfo.Location = item.FullName;
                    result.Add(gameInfo);
                }
                catch
                {
                    continue;
                }
            }

            return result.ToArray();

        }

        /// <summary>取得缓存中所有保存的游戏信息</summary>
        /// <returns>游戏信息数组</returns>
        public GameInfo[] GetCacheList()
        {
            var result = new List<GameInfo>();
            IEnumerable<string> combination;
            // Each subfolder of the cache is one cache entry; folders without GameInfo.bin are
            // ignored.
            foreach (var directory in Directory.GetDirectories(_cahePath))
            {
                combination = Directory.GetFiles(directory, GameInfoFileName);
                var files = combination.ToArray();
                //取得游戏ID信息文件
                if (files.Length > 0)
                {
                    try
                    {
                        // GameInfo.bin holds an object array that GameInfo rebuilds itself from;
                        // if this fails, the whole folder is skipped.
                        object[] ojbArray = (object[])CustomSerializer.Deserialize(files[0]);
                        GameInfo gameInfo = new GameInfo();
                        gameInfo.LoadSerializationData(ojbArray);
                        gameInfo.Location = files[0];

                        var iniPath = Path.Combine(directory, ModsIniFileName);
                        // A missing or unreadable Mods.ini doesn't drop the entry; the game info
                        // is still added, just without mods from that file.
                        if (File.Exists(iniPath))
                        {
                            try
                            {
                                using (var fs = File.Open(iniPath, FileMode.Open))
                                {
                                    gameInfo.ModsInfo = CustomSerializer.Deserialize(fs) as GameModsInfo;
                                }
                            }
                            catch
                            {
                            }
                        }

                        result.Add(gameInfo);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>获取可用的模组列表</summary>
        public IEnumerable<GameModInfo> GetAvaliableModList()
        {
            return GCC.GetModsInfo();
        }

        /// <summary>根据指定的游戏信息为新游戏创建一个游戏缓存</summary>
        public string CreateNewCache(GameInfo gameInfo, bool saveModIniFile)
        {
            //创建游戏缓存目录
            var path = Path.Combine(_cahePath, Guid.NewGuid().ToString());
            FileUtils.CreateDirectory(path);
            //将游戏信息存在缓存中
            CustomSerializer.Serialize(gameInfo.GetSerializationData(), Path.Combine(path, GameInfoFileName));
            // Mods.ini is written only when asked for and when there is mods info, and
            // GetCacheList treats it as optional. The returned path is the new cache folder.
            if (saveModIniFile && gameInfo.ModsInfo != null)
            {
                CustomSerializer.Serialize(gameInfo.ModsInfo, Path.Combine(path, ModsIniFileName));
            }
            return path;
        }

        public static PublishInfo GetPublishInfo(string zipLocation)
        {
            // The cast throws if the package's info entry doesn't deserialize to a PublishInfo.
            return (PublishInfo)GetObjectFromZip(zipLocation, BasePublicator.InfoFileName);
        }

        public static PublishInfo GetFilePublishInfo(string fileLocation)
        {
            return (PublishInfo)CustomSerializer.Deserialize(fileLocation);
        }

        #endregion

        #region HelpfulMethods

        private void Initialize()
        {
            _environment = new GameEnvironment();
            _cahePath = Path.Combine(_environment.ApplicationDataLocation, CacheName);
            FileUtils.CreateDirectory(_cahePath);
        }

        public static GameInfo GetGameInfo(string zipLocation)
        {
            GameInfo result = new GameInfo();
            // Reads GameInfo.bin from the zip. ModsInfo is never null on return: it falls back to
            // an empty GameModsInfo when the entry is missing or is not a GameModsInfo.
            result.LoadSerializationData((object[])GetObjectFromZip(zipLocation, GameCache.GameInfoFileName));
            if (ModIniFileExits(zipLocation, ModsIniFileName))
            {
                result.ModsInfo = GetObjectFromZip(zipLocation, ModsIniFileName) as GameModsInfo;
            }
            if (result.ModsInfo == null)
            {
                result.ModsInfo = new GameModsInfo();
            }
            return result;
        }

        private static bool ModIniFileExits(string zipLocation, string modsIniFileName)
        {
            var zipPacket = new ZipPackage();
            var result = zipPacket.FileExists(modsIniFileName, zipLocation);
            return result;
        }

        public static object GetObjectFromZip(string zipLocation, string fileName)
        {
            using (var ms = new MemoryStream())
            {
                ZipPackage publicMng = new ZipPackage();
                publicMng.UnpackFile(fileName, zipLocation, ms);

                // Unpacking leaves the stream at its end, so it is rewound before deserializing;
                // the stream is disposed after the object is returned.
                ms.Position = 0;
                return Storage.Publish.CustomSerializer.Deserialize(ms);
            }
        }

        #endregion
    }
}

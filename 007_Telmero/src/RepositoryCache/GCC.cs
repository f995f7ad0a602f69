/*
 * Keeps a hidden GCC directory under the mods location that holds copies of .mdm mod files. Copies
 * are arranged as HumanName.Guid folders, each with one subfolder per cached version. The static
 * constructor builds the cache: it creates the folder when absent, copies mods from the mods
 * location, then imports and deletes the Update folder. Init exists to trigger that constructor.
 * Hit finds a cached version by mod Guid and last-write date, and GetModLocation returns the
 * cached file path for a mod.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;


namespace RepositoryCache
{
    public static class GCC
    {
        private const string GCCName = "GCC";

        private static string _gccLocation;
        private static string _modsLocation;


        static GCC()
        {
            var gameEnvironment = new GameEnvironment();

            _modsLocation = gameEnvironment.ModsLocation;
            _gccLocation = Path.Combine(_modsLocation, GCCName);

            //New environment
            if (!Directory.Exists(_gccLocation))
            {
                CreateGCC();
            }

            // UpdateGCC runs first, so a mod in the mods folder claims its version folder. An
            // update with the same version is then skipped because the folder already exists.
            UpdateGCC();
            UpdateUpdates();
        }

        /// <summary>
        /// Stub for static init
        /// </summary>
        public static void Init()
        {
            
        }

        /// <summary>
        /// Look for Updates because of updates don't have a valid GCCInfo structure
        /// </summary>
        private static void UpdateUpdates()
        {
            // A missing Update folder means there is nothing to import.
            string updatesLocation = Path.Combine(_modsLocation, "Update");
            if (!Directory.Exists(updatesLocation))
            {
                return;
            }

            foreach (var gameModInfo in GetModsInfo(updatesLocation))
            {
                string gccModPath = Path.Combine(_gccLocation, gameModInfo.HumanName + "." + gameModInfo.Info.Info.ModInfo.Guid);
                if (!Directory.Exists(gccModPath))
                {
                    Directory.CreateDirectory(gccModPath);
                }

                // GetGCCName names the version subfolder. If it already exists, that version is
                // cached and nothing is copied.
                string gccItemLocation = Path.Combine(gccModPath, gameModInfo.GetGCCName()); // get the full name
                if (!Directory.Exists(gccItemLocation))
                {
                    Directory.CreateDirectory(gccItemLocation);
                    // The file is named after the mod folder up to its first dot. For example,
                    // folder Alpha.<guid> gives Alpha.mdm.
                    FileUtils.CopyFile(gameModInfo.Location, Path.Combine(gccItemLocation, Path.GetFileName(gccModPath).Split('.')[0] + ".mdm"));
                }
            }

            // The Update folder is removed after the loop, whether or not each file needed
            // copying.
            FileUtils.DeleteDirectory(updatesLocation);
        }


        private static void CreateGCC()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(_gccLocation);

            // Adds Hidden while keeping any attributes already set.
            if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                directoryInfo.Attributes = directoryInfo.Attributes | FileAttributes.Hidden;
            }
        }


        private static void UpdateGCC()
        {
            foreach (var gameModInfo in GetModsInfo(_modsLocation))
            {
                string gccModDir = Path.Combine(_gccLocation, gameModInfo.HumanName + "." + gameModInfo.Info.Info.ModInfo.Guid);
                if (!Directory.Exists(gccModDir))
                {
                    Directory.CreateDirectory(gccModDir);
                }
                
                string gccItemLocation = Path.Combine(gccModDir, gameModInfo.GetGCCName()); // get the full name

                if (!Directory.Exists(gccItemLocation))
                {
                    Directory.CreateDirectory(gccItemLocation);
                    // The copy is named HumanName.mdm, which is the name GetModLocation looks for.
                    FileUtils.CopyFile(gameModInfo.Location, Path.Combine(gccItemLocation, gameModInfo.HumanName + ".mdm"));
                }
            }
        }


        public static IEnumerable<GameModInfo> GetModsInfo()
        {
            return GetModsInfo(_modsLocation);
        }


        /// <summary>
        /// Get GameModInfo from GCCItem
        /// </summary>
        /// <param name="gccItem">GCCItem to check</param>
        /// <returns>Return current GameModInfo</returns>
        private static GameModInfo GetGameModInfo(GCCItem gccItem)
        {
            // Only the top level of the version folder is scanned, so the result is the first .mdm
            // there, or null.
            return GetModsInfo(gccItem.FullName).FirstOrDefault();
        }


        /// <summary>
        /// Get all ModInfo to display when user need to select a map or access to settings
        /// </summary>
        /// <returns>List of ModInfo</returns>
        private static IEnumerable<GameModInfo> GetModsInfo(string location)
        {
            var gameModInfos = new List<GameModInfo>();

            // A missing folder yields an empty list rather than an exception.
            if (FileUtils.ExistsDirectory(location))
            {
                var directoryInfo = new DirectoryInfo(location);
                FileInfo[] files = directoryInfo.GetFiles("*.mdm");

                foreach (var file in files)
                {
                    try
                    {
                        gameModInfos.Add(new GameModInfo
                        {
                            Info = GameCache.GetPublishInfo(file.FullName),
                            Location = file.FullName, 
                            CreationDate = file.LastWriteTime,
                            HumanName = FixContentName(Path.GetFileNameWithoutExtension(file.Name))
                        });
                    }
                        // If we can't get the ModInfo, we don't need it
                    catch (Exception ex)
                    {
                        // Files whose publish info cannot be read are logged and left out, so one
                        // bad file does not stop the scan.
                        Console.WriteLine(ex);
                    }
                }
            }

            return gameModInfos;
        }

        private static string FixContentName(string filename)
        {
            // Names starting with "Content_##_" are cut to their first 7 characters. For example,
            // "Content_##_Map" becomes "Content".
            if (filename.StartsWith("Content_##_"))
            {
                return filename.Substring(0, 7);
            }
            return filename;
        }


        public static string GetModLocation(GameModInfo gameModInfo)
        {
            // Uses the same HumanName.Guid plus GetGCCName path that UpdateGCC creates. A missing
            // version folder throws.
            string gccItemLocation = Path.Combine(_gccLocation, Path.Combine(gameModInfo.HumanName + "." + gameModInfo.Info.Info.ModInfo.Guid, gameModInfo.GetGCCName()));

            if (Directory.Exists(gccItemLocation))
            {
                return Path.Combine(gccItemLocation, gameModInfo.HumanName + ".mdm");
            }

            throw new Exception("Impossible to get mod.");
        }


        /// <summary>
        /// Hit a ModInfo structure to check if it's in the cache
        /// </summary>
        /// <param name="lastWriteDateUtc">LastWriteTime</param>
        /// <param name="guid">Unique Guid</param>
        /// <returns></returns>
        public static GameModInfo Hit(DateTime lastWriteDateUtc, Guid guid)
        {
            // Null when no cached version matches. Otherwise the mod info is read from the chosen
            // version folder.
            GCCItem gccItem = GetGCCItem(lastWriteDateUtc, guid);
            if (gccItem == null)
            {
                return null;
            }
            return GetGameModInfo(gccItem);
        }


        /// <summary>
        /// Get a GCCItem from GCC
        /// </summary>
        /// <param name="lastWriteDateUtc">LastWriteTime</param>
        /// <param name="guid">Unique Guid</param>
        /// <returns></returns>
        private static GCCItem GetGCCItem(DateTime lastWriteDateUtc, Guid guid)
        {
            // Look for a corresponding GUID
            DirectoryInfo guidDirectory = new DirectoryInfo(_gccLocation).GetDirectories().Where(p => (p.Name.Split('.'))[1] == guid.ToString()).FirstOrDefault();
            // Folder names are split on dots, and the second part is compared with
            // guid.ToString(). No matching folder is a miss.
            if (guidDirectory == null)
            {
                return null;
            }

            // map to GCCItem
            var gccItems = guidDirectory.GetDirectories().Select(p => new GCCItem(p));

            // A Guid folder without version subfolders also counts as a miss.
            if (gccItems.Count() == 0)
            {
                return null;
            }

            // sort it
            var orderedGccItems = gccItems.OrderBy(p => p.Date);

            // If only one, get it, not need to go any further
            if (orderedGccItems.Count() == 1)
            {
                // A single version is returned regardless of lastWriteDateUtc.
                return orderedGccItems.ToArray()[0];
            }


            // With several versions, they are scanned oldest first. The first one dated on or
            // before this fixed cutoff and earlier than lastWriteDateUtc is returned. Later
            // versions are never picked here, and no match gives null. For example, two versions
            // both before the cutoff and both older than lastWriteDateUtc return the older one.
            DateTime deprecatedDate = new DateTime(2010, 9, 19);
            foreach(var gccItem in orderedGccItems)
            {
                if (!(gccItem.Date > deprecatedDate))
                {
                    if (lastWriteDateUtc > gccItem.Date)
                    {
                        return gccItem;
                    }
                }
            }
            return null;
        }
    }
}

/*
 * Static helpers that wrap file-system calls. Each checks its arguments for null and passes paths
 * through GetRealPath. Create and delete do nothing for an empty name or when there is nothing to
 * do. Deletes retry once after clearing read-only attributes, and copies clear the read-only
 * attribute on what they write. CopyDirectory and RemoveReadOnlyFlag recurse through
 * subdirectories.
 */
using System;
using System.IO;

namespace Common
{
    public static class FileUtils
    {
        #region Helpers

        /// <summary>
        /// Returns the path unchanged; every other method still calls it, so a mapping added here
        /// applies to all of them.
        /// </summary>
        public static string GetRealPath(string path)
        {
            return path;
        }

        public static bool ExistsDirectory(string directoryName)
        {
            if (directoryName == null)
            {
                throw new ArgumentNullException("directoryName");
            }

            return Directory.Exists(GetRealPath(directoryName));
        }

        public static bool ExistsFile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            return File.Exists(GetRealPath(fileName));
        }

        public static void CreateDirectory(string directoryName)
        {
            if (directoryName == null)
            {
                throw new ArgumentNullException("directoryName");
            }
			
			// An empty name returns instead of reaching Directory.CreateDirectory, and an existing
			// directory needs no work.
			if(directoryName.Length == 0 || ExistsDirectory(directoryName))
			{
				return;
			}

            string realDirectory = FileUtils.GetRealPath(directoryName);

            Directory.CreateDirectory(realDirectory);

        }

        public static void DeleteDirectory(string directoryName)
        {
            if(directoryName == null)
            {
                throw new ArgumentNullException("directoryName");
            }

            if(directoryName.Length == 0 || !ExistsDirectory(directoryName))
            {
                return;
            }

            var realDirectory = GetRealPath(directoryName);
            try
            {
                // Recursive delete; an UnauthorizedAccessException, which read-only entries can
                // cause, leads to clearing read-only flags across the tree and a second attempt
                // whose exceptions are not caught.
                Directory.Delete(realDirectory, true);
            }
            catch(UnauthorizedAccessException)
            {
                RemoveReadOnlyFlag(realDirectory);
                Directory.Delete(realDirectory, true);
            }
        }

        public static void DeleteFile(string fileName)
        {
            if(fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if(fileName.Length == 0 || !ExistsFile(fileName))
            {
                return;
            }

            var realFileName = GetRealPath(fileName);
            try
            {
                // Same single retry as DeleteDirectory, after clearing the file's read-only flag.
                File.Delete(realFileName);
            }
            catch(UnauthorizedAccessException)
            {
                RemoveReadOnlyFlag(realFileName);
                File.Delete(realFileName);
            }
        }

        public static void CopyDirectory(string source, string destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            string realSource = FileUtils.GetRealPath(source);
            string realDestination = FileUtils.GetRealPath(destination);

            // Creating the destination first gives the file copies and the recursion a place to
            // write; an existing destination is accepted.
            Directory.CreateDirectory(realDestination);

            //Files
            String[] files = Directory.GetFiles(realSource);
            foreach (String file in files)
            {
                // Passes the unmapped paths joined with the entry's name, so CopyFile applies
                // GetRealPath itself.
                CopyFile(Path.Combine(source, Path.GetFileName(file)), Path.Combine(destination, Path.GetFileName(file)));
            }

            //Directories
            String[] directories = Directory.GetDirectories(realSource);
            foreach (String directory in directories)
            {
                // Each subdirectory is copied into a same-named folder under the destination, to
                // any depth.
                CopyDirectory(Path.Combine(source, Path.GetFileName(directory)), Path.Combine(destination, Path.GetFileName(directory)));
            }
        }

        public static void CopyFile(string source, string destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            string realSource = FileUtils.GetRealPath(source);
            string realDestination = FileUtils.GetRealPath(destination);

            // Overwrites an existing destination file.
            File.Copy(realSource, realDestination, true);

            // A copy keeps the source's attributes, so a read-only source would give a read-only
            // copy; clearing the flag lets later overwrites and deletes succeed.
            RemoveReadOnlyFlag(realDestination);
        }

        private static void RemoveReadOnlyFlag(string path)
        {
            var attributes = File.GetAttributes(path);
            // XOR runs only after the check shows the bit is set, so it clears that bit and leaves
            // the other attributes as they were.
            if((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(path, attributes ^ FileAttributes.ReadOnly);
            }

            // For a directory, every entry, file or subdirectory, is cleared recursively.
            if(Directory.Exists(path))
            {
                var childPathes = Directory.GetFileSystemEntries(path);
                foreach(var childPath in childPathes)
                {
                    RemoveReadOnlyFlag(childPath);
                }
            }
        }

        #endregion
    }
}

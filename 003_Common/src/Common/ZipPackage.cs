/*
 * Packs a folder into an Open Packaging Conventions package and unpacks all parts, a subset of
 * parts or a single part, raising StepCompleted as work completes. Each method opens the package
 * itself and disposes it before returning, so calls do not depend on each other. Part names come
 * from paths relative to the packed folder. When unpacking, GetOutputPath resolves each name
 * against the output folder and rejects any that would land outside it. Data is copied in both
 * directions through fixed-size buffer loops.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Common
{
    public class ZipPackage
    {
        /// <summary>
        /// Raised once for each unpacked part, and once after a whole folder has been packed.
        /// </summary>
        public event EventHandler StepCompleted;

        public event EventHandler End;

        public int GetPackageFilesCount(string zipArchiveName)
        {
            // The open is outside the try, so a missing or unreadable archive throws; only
            // failures while counting parts give 0.
            using(Package zip = Package.Open(zipArchiveName, FileMode.Open))
            {
                try
                {
                    return zip.GetParts().Count();
                }
                catch(Exception)
                {
                    return 0;
                }
            }
        }

        public void PackFolder(string zipArchiveName, string folderName)
        {
            // FileMode.Create replaces any existing archive.
            using(Package zip = Package.Open(zipArchiveName, FileMode.Create))
            {
                int filesCount = 0;

                // The folder is both the start and the current directory, so its own files are
                // named at the package root.
                AddDirectoryToZip(zip, folderName, folderName, ref filesCount);

                OnStepCompleted();
            }
        }

        public void UnpackFolder(string outputFolder, string zipArchiveName)
        {
            using(Package zip = Package.Open(zipArchiveName, FileMode.Open))
            {
                foreach(PackagePart part in zip.GetParts())
                {
                    string uriPath = part.Uri.OriginalString;

                    // Drops a leading separator so the name is relative; a rooted second argument
                    // would make Path.Combine ignore outputFolder.
                    if(uriPath.StartsWith("/") || uriPath.StartsWith("\\"))
                    {
                        uriPath = uriPath.Remove(0, 1);
                    }

                    string fileName = GetOutputPath(outputFolder, uriPath);

                    // Creates the subfolders the part name implies before the file is written.
                    FileUtils.CreateDirectory(Path.GetDirectoryName(fileName));

                    // File.Create truncates an existing file.
                    using(FileStream unpackStream = File.Create(fileName))
                    {
                        using(Stream inputStream = part.GetStream())
                        {
                            UnpackStream(inputStream, unpackStream);

                            OnStepCompleted();
                        }
                    }
                }
            }
        }

        public void UnpackResources(string outputFolder, string zipArchiveName)
        {
            using(Package zip = Package.Open(zipArchiveName, FileMode.Open))
            {
                foreach(PackagePart part in zip.GetParts())
                {
                    string uriPath = part.Uri.OriginalString;
                    // Only parts under /Resources are extracted, with that prefix removed, e.g.
                    // '/Resources/a.png' becomes a.png in outputFolder; nothing creates that
                    // folder here, so File.Create needs it to exist.
                    if(uriPath.StartsWith("/Resources"))
                    {
                        string fileName = GetOutputPath(outputFolder, uriPath.Replace("/Resources/", ""));

                        using (FileStream unpackStream = File.Create(fileName))
                        {
                            using (Stream inputStream = part.GetStream())
                            {
                                UnpackStream(inputStream, unpackStream);

                                OnStepCompleted();
                            }
                        }
                    }
                }
            }
        }

        public void UnpackNonResources(string outputFolder, string zipArchiveName)
        {
            using (Package zip = Package.Open(zipArchiveName, FileMode.Open))
            {
                foreach(PackagePart part in zip.GetParts())
                {
                    string uriPath = part.Uri.OriginalString;
                    if(!uriPath.StartsWith("/Resources"))
                    {
                        // Removing every '/' maps '/data.xml' to data.xml and '/a/b.xml' to
                        // ab.xml, all directly in outputFolder.
                        string fileName = GetOutputPath(outputFolder, uriPath.Replace("/", ""));

                        using (FileStream unpackStream = File.Create(fileName))
                        {
                            using (Stream inputStream = part.GetStream())
                            {
                                UnpackStream(inputStream, unpackStream);

                                OnStepCompleted();
                            }
                        }
                    }
                }
            }
        }

        public bool FileExists(string fileName, string zipArchiveName)
        {
            try
            {
                using(Package zip = Package.Open(zipArchiveName, FileMode.Open))
                {
                    // Built the same way as in AddFileToZip, so the same relative name maps to the
                    // same part URI.
                    Uri uri = PackUriHelper.CreatePartUri(new Uri(".\\" + fileName, UriKind.Relative));

                    return zip.PartExists(uri);
                }
            }
            catch(Exception)
            {
                return false;
            }
        }

        public void UnpackFile(string fileName, string zipArchiveName, System.IO.Stream unpackStream)
        {
            using(Package zip = Package.Open(zipArchiveName, FileMode.Open))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri(".\\" + fileName, UriKind.Relative));

                // A missing part leaves unpackStream untouched and raises no event; the stream
                // stays open for the caller.
                if(zip.PartExists(uri))
                {
                    PackagePart part = zip.GetPart(uri);

                    using(Stream inputStream = part.GetStream())
                    {
                        UnpackStream(inputStream, unpackStream);

                        OnStepCompleted();
                    }
                }
            }
        }

        protected virtual void OnStepCompleted()
        {
            // With no subscribers, nothing is raised.
            if(StepCompleted != null)
            {
                StepCompleted(this, EventArgs.Empty);
            }
        }

        protected virtual void OnEnd()
        {
            if(End != null)
            {
                End(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Example: outputFolder 'C:\out' with '..\x.txt' resolves to C:\x.txt, which lacks the
        /// 'C:\out\' prefix and throws. The trailing separator on the prefix stops a sibling such
        /// as C:\output from passing, and the comparison ignores case. An empty outputFolder means
        /// the current directory.
        /// </summary>
        private static string GetOutputPath(string outputFolder, string relativePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(outputFolder) ? "." : outputFolder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

            if(!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Package part '{0}' lies outside the output folder.", relativePath));
            }

            return fullPath;
        }

        private static void AddDirectoryToZip(Package zip, string directory, string startDirectory, ref int filesCount)
        {
            // Strips the start folder's text to get a relative path, e.g. 'C:\src\img' with start
            // 'C:\src' gives '\img', and the separator is then removed.
            string currenntDirectory = directory.Replace(startDirectory, "");

            if(currenntDirectory.StartsWith("\\") || currenntDirectory.StartsWith("/"))
            {
                currenntDirectory = currenntDirectory.Remove(0, 1);
            }

            foreach(string file in Directory.GetFiles(directory))
            {
                AddFileToZip(zip, currenntDirectory, file);

                filesCount++;
            }

            foreach(string childDirectory in Directory.GetDirectories(directory))
            {
                AddDirectoryToZip(zip, childDirectory, startDirectory, ref filesCount);
            }
        }

        private static void AddFileToZip(Package zip, string directory, string fileToAdd)
        {
            // The '.\' prefix and the relative folder form a relative URI, from which
            // CreatePartUri builds the part name.
            string fullFileName = ".\\" + Path.Combine(directory, Path.GetFileName(fileToAdd));

            Uri uri = PackUriHelper.CreatePartUri(new Uri(fullFileName, UriKind.Relative));

            // An existing part with the same name is replaced.
            if(zip.PartExists(uri))
            {
                zip.DeletePart(uri);
            }

            // Parts get an empty content type and maximum compression.
            PackagePart part = zip.CreatePart(uri, "", CompressionOption.Maximum);

            using(FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read))
            {
                using(Stream destinationStream = part.GetStream())
                {
                    PackStream(fileStream, destinationStream);
                }
            }
        }

        private static void PackStream(FileStream inputStream, Stream outputStream)
        {
            // The buffer is at most 4096 bytes and smaller for a smaller file; an empty file gets
            // a zero-length buffer, so the first Read returns 0 and nothing is written.
            long bufferSize = inputStream.Length < 4096 ? inputStream.Length : 4096;

            byte[] buffer = new byte[bufferSize];

            int bytesRead = 0;

            long bytesWritten = 0;

            while((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                outputStream.Write(buffer, 0, bytesRead);

                bytesWritten += bufferSize;
            }
        }

        /// <summary>
        /// Copies in 4 KB chunks until Read returns 0; neither stream is closed here.
        /// </summary>
        private static void UnpackStream(Stream source, Stream target)
        {
            const int pumpStreamSize = 4 * 1024;
            byte[] buffer = new byte[pumpStreamSize];
            int bytesRead = 0;

            while((bytesRead = source.Read(buffer, 0, pumpStreamSize)) > 0)
            {
                target.Write(buffer, 0, bytesRead);
            }
        }
    }
}

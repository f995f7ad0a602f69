using System;
using System.IO;
using System.Linq;
using ContentModel;
using Storage.Publish;

namespace ContentBuilder
{
    /// <summary>
    /// Publishes the content set to the folder given as the argument: the info file, the header and
    /// data files, and the large objects under Resources. Media files beside them are kept.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            string resources = Path.Combine(folder, BasePublicator.ResourcesDirectoryName);
            foreach (string file in new[] { BasePublicator.InfoFileName, BasePublicator.HeaderFileName, BasePublicator.DataFileName })
            {
                File.Delete(Path.Combine(folder, file));
            }
            if (Directory.Exists(resources))
            {
                Directory.Delete(resources, true);
            }
            Directory.CreateDirectory(resources);

            ContentSet set = ContentSet.Build();
            PersistentRepository.UseStringCache = false;
            PersistentRepository.SerializeLargeObjects = false;
            PersistentRepository.UseFileForLargeObjects = true;
            PersistentRepository.LargeObjectFolderName = resources;
            var typeObjects = set.Entities.GroupBy(p => p.GetType()).ToDictionary(p => p.Key, p => p.ToList());
            CustomSerializer.Serialize(typeObjects, Path.Combine(folder, BasePublicator.HeaderFileName),
                Path.Combine(folder, BasePublicator.DataFileName));

            // The content's Guid is that of its data, so a changed set is never taken for a cache
            // built from an older one.
            var info = new PublishInfo
            {
                Info = new PublishContentInfo { Guid = GuidOfFiles(Path.Combine(folder, BasePublicator.HeaderFileName), Path.Combine(folder, BasePublicator.DataFileName)), Name = "Telmero" },
                Version = new Version(1, 0, 0, 0),
                ObjectsCount = set.Entities.Count(),
                ResourceCount = Directory.GetFiles(resources).Length
            };
            CustomSerializer.Serialize(info, Path.Combine(folder, BasePublicator.InfoFileName));
            Console.WriteLine("{0} entities of {1} types written to {2}", info.ObjectsCount, typeObjects.Count, folder);
        }

        private static Guid GuidOfFiles(params string[] fileNames)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] bytes = fileNames.SelectMany(File.ReadAllBytes).ToArray();
                return new Guid(md5.ComputeHash(bytes));
            }
        }
    }
}

/*
 * Describes a cache directory whose name is "yyyyMMdd.guid", parsing the date from the part before
 * the first dot and the Guid from the part after it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RepositoryCache
{
    public class GCCItem
    {
        public GCCItem(DirectoryInfo directoryInfo)
        {
            this.FullName = directoryInfo.FullName;
            // A name with no dot, a malformed date or a malformed Guid makes the constructor
            // throw; anything after a second dot is ignored.
            string[] sp = directoryInfo.Name.Split('.');
            this.Date = DateTime.ParseExact(sp[0], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            this.Guid = new System.Guid(sp[1]);
        }

        public string FullName { get; set; }

        public DateTime Date { get; set; }

        public Guid Guid { get; set; }
    }
}

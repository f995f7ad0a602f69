/*
 * Describes one game mod by location, publish info, display name and creation date, and identifies
 * it by a key built from the date and the mod's guid.
 */
using System;
using System.Globalization;

using Storage.Publish;

namespace RepositoryCache
{
    [Serializable]
    public class GameModInfo
    {
        private string _humanName;

        public string Location { get; set; }
        public PublishInfo Info { get; set; }

        public string HumanName
        {
            get
            {
                return _humanName;
            }

            set
            {
                _humanName = value;
            }
        }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The date is formatted as yyyyMMdd in the invariant culture, so the key does not depend
        /// on the machine's locale; Info and its nested members must not be null.
        /// </summary>
        public string GetGCCName()
        {
            return string.Format("{0}.{1}", CreationDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Info.Info.ModInfo.Guid);
        }

        /// <summary>
        /// Two entries are equal when their keys match; location and display name are ignored.
        /// </summary>
        public bool AreEquals(GameModInfo gameModInfo)
        {
            if(this.GetGCCName() != gameModInfo.GetGCCName())
            {
                return false;
            }
            return true;
        }
    }
}

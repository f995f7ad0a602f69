/*
 * Holds the temporary entity for each section of a resolve pass. It starts with Options, Target
 * and EncapsulatedTarget present but null.
 */
#region

using System.Collections.Generic;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.Wrappers;
using Common;
using ContentModel;

#endregion

namespace Telmero.Resolving.Strategy
{
    public class ResolveProcessingState
    {
        public ResolveProcessingState()
        {
            Sections = new Dictionary<ResolveSection, PersistEntity>();
            // Seeding these keys lets readers index the three sections before any result is set,
            // without a missing-key exception.
            Sections[ResolveSection.Options] = null;
            Sections[ResolveSection.Target] = null;
            Sections[ResolveSection.EncapsulatedTarget] = null;
        }

        /// <summary>
        /// The dictionary is required for processing temporary results.
        /// </summary>
        public Dictionary<ResolveSection, PersistEntity> Sections { get; set; }
    }
}

/*
 * Orders relationship rows so the player row comes first and the rest follow by Name.
 */
using System;
using System.Collections.Generic;

namespace Telmero.Core.Data
{
    public class RelationshipDescriptionsComparer : IComparer<RelationshipDescription>
    {

        #region IComparer<RelationshipDescription> Members

        public int Compare(RelationshipDescription x, RelationshipDescription y)
        {
            // The same reference returns 0 early, so a player row compared with itself is not
            // reported as smaller.
            if (x == y)
                return 0;

            if (x.IsPlayer)
                return -1;

            if (y.IsPlayer)
                return 1;

            return x.Name.CompareTo(y.Name);
        }

        #endregion
    }
}

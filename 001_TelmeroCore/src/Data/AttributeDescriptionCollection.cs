/*
 * Dictionary of attribute descriptions keyed by AttributeType, adding nothing to the base
 * dictionary.
 */
using System.Collections.Generic;

using Common;

using ContentModel;

namespace Telmero.Core.Data
{
    public class AttributeDescriptionCollection : Dictionary<AttributeType, AttributeDescription>
    {
        public AttributeDescriptionCollection()
            : base()
        {

        }


    }
}

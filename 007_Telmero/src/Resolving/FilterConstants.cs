/*
 * Defines named marker strings used as filter tokens while resolving. Each value is an upper-case
 * word wrapped in double underscores.
 */
using System;

namespace Telmero.Resolving
{
    [Serializable]
    public class FilterConstants
    {
        public const string Female = "__FEMALE__";
        public const string HighRelationship = "__HIGH_RELATIONSHIP__";
        public const string Information = "__INFORMATION__";
        public const string LowRelationship = "__LOW_RELATIONSHIP__";
        public const string Male = "__MALE__";
        public const string MedianRelationship = "__MEDIAN_RELATIONSHIP__";
        public const string OppositeGender = "__OPP_GENDER__";
    }
}

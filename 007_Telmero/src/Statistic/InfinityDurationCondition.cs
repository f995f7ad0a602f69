/*
 * An ExistenceCondition subtype that adds no fields or behavior of its own.
 */
using System;

namespace Telmero.Statistic
{
    [Serializable]
    public class InfinityDurationCondition : ExistenceCondition
    {
        public InfinityDurationCondition()
        {
        }
    }
}

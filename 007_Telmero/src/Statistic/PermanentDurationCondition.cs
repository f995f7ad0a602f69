/*
 * Infinite duration condition whose timer is bound to the game's general timer on construction, so
 * Repository.Game must already exist.
 */
using System;
using Telmero.Storage;

namespace Telmero.Statistic
{
    [Serializable]
    public class PermanentDurationCondition : InfinityDurationCondition
    {
        public PermanentDurationCondition()
        {
            _timer = Repository.Game.DateAndTimeSystem.GeneralTimer;
        }
    }
}

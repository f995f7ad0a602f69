/*
 * Narrows the base dictionary's condition list to the conditions that report they need checking at
 * the current timer time. Each read builds a new list, so changing the result leaves the stored
 * entries unchanged.
 */
using System;
using System.Collections.Generic;

using Storage;
using Telmero.Storage;
using Telmero.DateAndTime;
using ContentModel;
using Telmero.Statistic;


namespace Telmero.GameSystems
{
    [Serializable]
    public class InUseExistenceConditionDictionarySystem<T> : ExistenceConditionDictionarySystem<T> where T : PersistEntity
    {
        public override List<ExistenceCondition> this[T key]
        {
            get
            {
                List<ExistenceCondition> checkList = new List<ExistenceCondition>();
                foreach (var item in base[key])
                {
                    if (item.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime))
                    {
                        checkList.Add(item);
                    }
                }
                return checkList;
            }
        }
    }
}

/*
 * Orders preference options by ascending PreferenceValue for List.Sort in
 * AIHelper.CalculatePreference. Equal values compare as 0, and since List.Sort is not stable, ties
 * may come out in any order.
 */
using System.Collections.Generic;
using Telmero.Resolving;
using Telmero.Scheduler;
using Telmero.Storage;
using ContentModel;
using Telmero.Wrappers;
using Telmero.DateAndTime;
using Telmero.Statistic;

namespace Telmero.AI
{
    class PreferenceValueComparer:IComparer<PreferenceOption>
    {

        #region IComparer<PreferenceOption> Members

        public int Compare(PreferenceOption x, PreferenceOption y)
        {
            if (x.PreferenceValue < y.PreferenceValue)
            {
                return -1;
            }
            else if (x.PreferenceValue > y.PreferenceValue)
            {
                return 1;
            }
            else
            { 
                return 0;
            }
        }

        #endregion
    }
}

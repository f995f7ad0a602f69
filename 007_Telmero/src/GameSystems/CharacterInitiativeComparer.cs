/*
 * Orders characters by Initiative, then by Luck, Finesse, Intelligence and Insight as successive
 * tie-breakers, reading the statistics from the game's statistic system. Each comparison returns
 * the CompareTo result of the first key that differs, so List.Sort with this comparer puts lower
 * values first. Characters equal on all five keys compare as 0.
 */
namespace Telmero.GameSystems
{
    using System;
    using System.Collections.Generic;
    using Telmero.Storage;
    using ContentModel;
    using Telmero.Statistic;

    /// <summary>
    /// Comparer for sorting chatacters before processing phase
    /// </summary>
    class CharacterInitiativeComparer : IComparer<Character>
    {
        /// <summary>
        /// Compares two charactors and evaluate winner
        /// </summary>
        /// <param name="x">Character</param>
        /// <param name="y">Character</param>
        /// <returns>Result</returns>
        public int Compare(Character x, Character y)
        {
            if (x.Initiative != y.Initiative)
            {
                return x.Initiative.CompareTo(y.Initiative);
            }
            else
            {
                // Statistics are fetched only when initiatives tie. Example: initiatives 40 and 40
                // with Luck 3 and 5 give a negative result, placing x before y.
                int xValue = Repository.Game.StatisticSystem.GetEntityValue(x, StatisticKey.Luck);
                int yValue = Repository.Game.StatisticSystem.GetEntityValue(y, StatisticKey.Luck);

                if (xValue != yValue)
                {
                    return xValue.CompareTo(yValue);
                }
                else
                {
                    xValue = Repository.Game.StatisticSystem.GetEntityValue(x, StatisticKey.Finesse);
                    yValue = Repository.Game.StatisticSystem.GetEntityValue(y, StatisticKey.Finesse);

                    if (xValue != yValue)
                    {
                        return xValue.CompareTo(yValue);
                    }
                    else
                    {
                        xValue = Repository.Game.StatisticSystem.GetEntityValue(x, StatisticKey.Intelligence);
                        yValue = Repository.Game.StatisticSystem.GetEntityValue(y, StatisticKey.Intelligence);

                        if (xValue != yValue)
                        {
                            return xValue.CompareTo(yValue);
                        }
                        else
                        {
                            xValue = Repository.Game.StatisticSystem.GetEntityValue(x, StatisticKey.Insight);
                            yValue = Repository.Game.StatisticSystem.GetEntityValue(y, StatisticKey.Insight);

                            if (xValue != yValue)
                            {
                                return xValue.CompareTo(yValue);
                            }
                        }
                    }
                }
            }

            // Reached only when all five keys match; List.Sort is not stable, so such characters
            // may end up in either order.
            return 0;
        }
    }
}

/*
 * Gives hard bounds for each statistic key and clamps values into them; keys not listed fall back
 * to the range -100 to 100.
 */
using System;
using Telmero.Wrappers;

namespace Telmero.Statistic
{
    [Serializable]
    public static class StatisticHardLevelsHelper
    {
        /// <summary>
        /// Money reaches int.MaxValue, SkillTrainModifier, ParentalApproval and MeritTotal reach
        /// Int16.MaxValue (32767), and StudyLevel stops at 10.
        /// </summary>
        public static int GetMaxHardLevel(StatisticKey key)
        {
            switch (key)
            {
                case StatisticKey.Money:
                    return int.MaxValue;
                case StatisticKey.SkillTrainModifier:
                    return Int16.MaxValue;
                case StatisticKey.StudyLevel:
                    return 10;
                case StatisticKey.ParentalApproval:
                case StatisticKey.MeritTotal:
                    return Int16.MaxValue;
            }

            return 100;
        }

        /// <summary>
        /// Money, SkillLevel, StudyLevel and the three stress keys cannot go below 0.
        /// </summary>
        public static int GetMinHardLevel(StatisticKey key)
        {
            switch (key)
            {
                case StatisticKey.Money:
                case StatisticKey.SkillLevel:
                case StatisticKey.StudyLevel:
                case StatisticKey.StressLevel:
                case StatisticKey.StressMaximum:
                case StatisticKey.StressMinimum:
                    return 0;
            }

            return -100;
        }

        /// <summary>
        /// Clamps the value into the key's bounds; e.g. StudyLevel 15 becomes 10, and an unlisted
        /// key at -150 becomes -100.
        /// </summary>
        public static int GetLevel(StatisticKey key, int value)
        {
            return Math.Max(GetMinHardLevel(key), Math.Min(GetMaxHardLevel(key), value));
        }
    }
}

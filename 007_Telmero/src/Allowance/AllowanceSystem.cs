/*
 * Sets a character's Allowance statistic to money plus parental approval, replacing the sum with
 * zero when it falls below the hard minimum for money. InitializeCharacter does this
 * unconditionally, while AllowanceExecute does it only on the two allowance days.
 */
using System;
using Telmero.GameSystems;
using Telmero.Storage;
using ContentModel;
using Telmero.Statistic;

namespace Telmero.Allowance
{
    [Serializable]
    public class AllowanceSystem : BaseSystem
    {

        #region Поля и свойства
        [NonSerialized]
        public const DaysAM FirstAllowanceDay = DaysAM.FirstAutumn;
        [NonSerialized]
        public const DaysAM SecondAllowanceDay = DaysAM.EighthAutumn;
        #endregion


        #region Методы

        public void InitializeCharacter(Character character)
        {
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(character);

            int money = entityStatistic.GetValue(StatisticKey.Money);
            int parentApproval = entityStatistic.GetValue(StatisticKey.ParentalApproval);

            int value = money + parentApproval;
            // Example: with money 5, approval -20 and a hard minimum of 0, the sum -15 is replaced
            // by 0.
            if (value < StatisticHardLevelsHelper.GetMinHardLevel(StatisticKey.Money))
                value = 0;

            entityStatistic.SetValue(StatisticKey.Allowance, value);
        }

        #endregion

        public SystemExecutionResult AllowanceExecute(Character initiator)
        {
            DaysAM todayDay = Repository.Game.NowDateTime.Date.Day;
            // On any other day nothing changes and DefaultFailure is returned, so callers can tell
            // a skipped day from a paid one.
            if (todayDay == FirstAllowanceDay || todayDay == SecondAllowanceDay)
            {
                EntityStatistic stat = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                int parentApproval = stat.GetValue(StatisticKey.ParentalApproval);
                int money = stat.GetValue(StatisticKey.Money);
                int newMoney = parentApproval + money;
                if (newMoney < StatisticHardLevelsHelper.GetMinHardLevel(StatisticKey.Money))
                    newMoney = 0;
                stat.SetValue(StatisticKey.Allowance, newMoney);
                return SystemExecutionResult.Success;
            }
            return SystemExecutionResult.DefaultFailure;
        }
    }

}

/*
 * Applies a damage effect's magnitude to one entity's statistics and picks the reaction by the
 * entity's runtime type. The damaged entity is the resolved target when there is one, otherwise
 * the effect's initiator. Characters turn excess damage into stress and familiars become ill.
 * Monsters and item instances are destroyed once their value is used up. Any other type fails.
 */
namespace Telmero.Effects
{
    using Telmero.GameSystems;
    using Telmero.Statistic;
    using Telmero.Storage;
    using Telmero.Wrappers;
    using ContentModel;
    using System;

    [Serializable]
    public class DamageImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            EffectEx compiledContext = (EffectEx) innerContext.CompiledContext;
            PersistEntity initiator = innerContext.Initiator;
            // A resolved target replaces the initiator as the damaged entity. When stress is
            // charged later, the original initiator is still read from innerContext.
            if ((compiledContext.ResolvingInfo.Target != null) && (compiledContext.ResolvingInfo.Target.Entity != null))
            {
                initiator = compiledContext.ResolvingInfo.Target.Entity;
            }
            // Zero or negative magnitude counts as a failure, so this path never raises a value.
            if ((initiator == null) || (compiledContext.Magnitude <= 0))
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (initiator is Character)
            {
                EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                int vitality = entityStatistic.GetValue(StatisticKey.VitalityLevel);
                entityStatistic.SetValue(StatisticKey.VitalityLevel, vitality - compiledContext.Magnitude);
                // Excess damage becomes stress: vitality 3 and magnitude 5 leave vitality at -2
                // and expand stress by 2. When vitality equals magnitude the excess is 0, but the
                // call still happens.
                if (vitality <= compiledContext.Magnitude)
                {
                    Repository.Game.StressSystem.ExpandStressLevel(innerContext.Initiator, (Character) initiator, compiledContext.Magnitude - vitality);
                }
            }
            else if (initiator is Familiar)
            {
                EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                int vitality = entityStatistic.GetValue(StatisticKey.VitalityLevel);
                entityStatistic.SetValue(StatisticKey.VitalityLevel, vitality - compiledContext.Magnitude);
                if (vitality <= compiledContext.Magnitude)
                {
                    ((Familiar) initiator).IsIll = true;
                }
            }
            else if (initiator is Monster)
            {
                EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                int vitality = entityStatistic.GetValue(StatisticKey.VitalityLevel);
                entityStatistic.SetValue(StatisticKey.VitalityLevel, vitality - compiledContext.Magnitude);
                // On lethal damage the monster's statistics are cleared and vitality is pinned to
                // 0 before the entity is marked destroyed.
                if (vitality <= compiledContext.Magnitude)
                {
                    entityStatistic.Cleanout();
                    entityStatistic.SetValue(StatisticKey.VitalityLevel, 0);
                    initiator.IsDestroyed = true;
                }
            }
            else if (initiator is ItemInstance)
            {
                EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(initiator);
                // Durability is compared against four times the magnitude, and the difference is
                // stored in DurabilityStep. For example, durability 10 with magnitude 2 stores 2,
                // while durability 8 with magnitude 2 takes the destroy branch.
                int durability = entityStatistic.GetValue(StatisticKey.Durability);
                entityStatistic.SetValue(StatisticKey.DurabilityStep, durability - (compiledContext.Magnitude * 4));
                if (durability <= (compiledContext.Magnitude * 4))
                {
                    entityStatistic.Cleanout();
                    entityStatistic.SetValue(StatisticKey.DurabilityStep, 0);
                    initiator.IsDestroyed = true;
                }
            }
            else
            {
                return SystemExecutionResult.DefaultFailure;
            }
            return SystemExecutionResult.Success;
        }
    }
}

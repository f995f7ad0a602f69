/*
 * Looks up an entity's statistic and returns its effect conditions for a key and effect type. An
 * entity with no statistic gives null rather than an empty sequence, so callers have to check for
 * null before enumerating.
 */
using System.Collections.Generic;
using Telmero.Effects;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    using EffectCondition = Telmero.Effects.EffectCondition;
    public class StatisticEffectsHelper
    {
        public IEnumerable<EffectCondition> EnumerateEffectsConditions(PersistEntity entity, StatisticKey key, EffectType effectType)
        {
            EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic(entity);
            if (statistic == null)
            {
                return null;
            }
            return statistic.GetEffectConditions(key, effectType);
        }
    }
}

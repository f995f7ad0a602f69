/*
 * Adds up the magnitudes of the Aptitude and Dereliction effects on an actor skill's level whose
 * source entity is a spell, an ability or an action. GetVaryLevel stores the matching effect
 * conditions in _conditions; for a parent skill it removes conditions that also come through the
 * actor's child skills. It then calls VaryLevel for each of the three source types, which filters
 * the stored conditions by source type and duration and sums their magnitudes. VaryLevel and
 * GetEntities read _conditions, so they give meaningful results only after GetVaryLevel has set
 * it.
 */
using System.Collections.Generic;
using ContentModel;
using System.Linq;
using Telmero.Effects;
using Telmero.Statistic;
using Telmero.Storage;

namespace Telmero.GameSystems
{
    using Ability = ContentModel.Ability;
    using EffectCondition = Telmero.Effects.EffectCondition;
    /// <summary>
    /// Представляет класс, предоставляющий расчет влияния таланта на список достигнутых навыков актера.
    /// </summary>
    class SkillSystemHelper
    {
        /// <summary>
        /// Представляет класс, описывающий информацию о зависимости навыка от заклинания.
        /// </summary>
        class EntityInfo
        {
            /// <summary>
            /// Возвращает или задает степень зависимости навыка.
            /// </summary>
            public int Magnitude { get; set; }

            /// <summary>
            /// Возвращает или задает длительности влияния заклинания на навык (за раунд).
            /// </summary>
            public int Duration { get; set; }
        }

        /// <summary>
        /// Per-call working set, replaced on every GetVaryLevel call; its LINQ queries are
        /// deferred, so they are evaluated when VaryLevel enumerates them.
        /// </summary>
        private IEnumerable<EffectCondition> _conditions;

        /// <summary>
        /// Возвращает итоговое количество бонусов или штрафов к навыку актера полученного за счет его взаимодействий с миром (заклинания, способности).
        /// </summary>
        /// <param name="actorSkill">Навык актора.</param>
        /// <returns>Количество бонусов</returns>
        public int GetVaryLevel(ActorSkill actorSkill)
        {
            StatisticEffectsHelper helper = new StatisticEffectsHelper();

            _conditions = helper.EnumerateEffectsConditions(actorSkill, StatisticKey.SkillLevel, EffectType.Aptitude).Concat(
                    helper.EnumerateEffectsConditions(actorSkill, StatisticKey.SkillLevel, EffectType.Dereliction));

            IEnumerable<EffectCondition> exceptConditions = new List<EffectCondition>();

            // Child skills the actor has no ActorSkill for are skipped, so only conditions present
            // on existing child actor skills are excluded.
            if (actorSkill.Skill.IsParent)
            {
                foreach (Skill childSkill in actorSkill.Skill.ChildSkills)
                {
                    ActorSkill childActorSkill = Repository.Game.SkillSystem.GetActorSkill(actorSkill.Actor, childSkill);
                    if (childActorSkill == null)
                        continue;
                    
                    exceptConditions = exceptConditions.Concat(
                        helper.EnumerateEffectsConditions(childActorSkill, StatisticKey.SkillLevel, EffectType.Aptitude).Concat(
                        helper.EnumerateEffectsConditions(childActorSkill, StatisticKey.SkillLevel, EffectType.Dereliction)));
                }

                // Except also returns distinct elements, so a condition that appears twice is
                // counted once.
                _conditions = _conditions.Except(exceptConditions);
            }

            int value = 0;
            // For example, magnitudes 2 from a spell and -1 from an action give 1.
            value += VaryLevel<Spell>();
            value += VaryLevel<Ability>();
            value += VaryLevel<Action>();
            return value;
        }

        private int VaryLevel<T>() where T : ActionEntityBase
        {
            int value = 0;
            IEnumerable<EntityInfo> entities = GetEntities<T>();
            if (entities.Count() > 0)
            {
                foreach (EntityInfo entity in entities)
                {
                    value += entity.Magnitude;
                }
            }
            return value;
        }

        private IEnumerable<EntityInfo> GetEntities<T>() where T : ActionEntityBase
        {
            var typeConditions = _conditions.Where(p => p.ParentCondition.Context.ParentContext.CompiledContext.Entity is T);
            // Conditions with a duration of 0 or greater than 2 are kept, so entities lasting 1 or
            // 2 rounds add nothing; the query is deferred, so CreateEntityInfo runs every time the
            // result is enumerated.
            var entities = typeConditions.Select(p => CreateEntityInfo(p)).Where(p => p.Duration == 0 || p.Duration > 2);
            return entities;
        }

        private EntityInfo CreateEntityInfo(EffectCondition condition)
        {
            PersistEntity entity = condition.ParentCondition.Context.ParentContext.CompiledContext.Entity;
            // Duration stays 0 unless the source is an ActionEntityBase; conditions reaching here
            // through GetEntities always have such a source.
            EntityInfo info = new EntityInfo() { Magnitude = condition.Effect.Effect.Magnitude };
            if (entity is ActionEntityBase)
            {
                info.Duration = ((ActionEntityBase)entity).Duration;
            }
            return info;
        }
    }
}

/*
 * Defines a persisted finalizer whose Invoke does nothing by default, and a skill variant that
 * removes a parent skill from the statistics once it is left without children. For a parent skill
 * it checks that skill's own children. For a child skill it checks the modifiable parent, and a
 * non-modifiable child that is the parent's only child counts as no child. Removal clears the
 * skill's step, minimum, maximum and level values and takes it out of its actor's Skills.
 */
#region

using System;
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Wrappers;
using Common;
using ContentModel;

#endregion

namespace Telmero.Statistic
{
    public class StatisticFinalizer : PersistEntity
    {
        public virtual void Invoke()
        {
        }
    }

    public class SetSkillStatisticFinalizer : StatisticFinalizer
    {
        public ActorSkill ActorSkill { get; set; }

        /// <summary>
        /// ActorSkill must be set before Invoke, because both branches read its Skill.
        /// </summary>
        public override void Invoke()
        {
            if (ActorSkill.Skill.IsParent)
            {
                //Если у родительского навыка нет дочерних, то его нужно удалить из статистики.
                if (Repository.Game.SkillSystem.GetChildActorSkills(ActorSkill).Count == 0)
                {
                    RemoveFromStatistic(ActorSkill);
                }
            }
            else
            {
                //Если нет дочерних
                if (ActorSkill.Skill.Parent != null)
                {
                    ActorSkill parentActorSkill = Repository.Game.SkillSystem.GetParentActorSkill(ActorSkill);

                    // A missing or non-modifiable parent is left untouched.
                    if (parentActorSkill != null && parentActorSkill.IsModifiable)
                    {
                        List<ActorSkill> childActorSkills = Repository.Game.SkillSystem.GetChildActorSkills(parentActorSkill);

                        // Example: a parent whose only child is this non-modifiable skill is
                        // removed. It stays if this skill is modifiable or if other children
                        // remain.
                        if (childActorSkills.Count == 0 || !ActorSkill.IsModifiable && childActorSkills.Count == 1 &&
                            childActorSkills.Contains(ActorSkill))
                        {
                            RemoveFromStatistic(parentActorSkill);
                        }
                    }
                }
            }
        }

        private void RemoveFromStatistic(ActorSkill actorSkill)
        {
            //Удаление навыка из статистики
            EntityStatistic entityStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill);

            entityStatistic.RemoveValues(StatisticKey.SkillStep);
            entityStatistic.RemoveValues(StatisticKey.SkillLevelMinimum);
            entityStatistic.RemoveValues(StatisticKey.SkillLevelMaximum);
            entityStatistic.RemoveValues(StatisticKey.SkillLevel);

            //Удаление навыка у актера
            EntityStatistic entityCharStatistic = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill.Actor);

            // The actor keeps its other skills; only this ActorSkill is taken out of its Skills
            // value.
            entityCharStatistic.RemoveValue(StatisticKey.Skills, actorSkill);
        }

        /// <summary>
        /// Сохранение в поток
        /// </summary>
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // The skill is written as a persisted entity reference after the base data, and
            // LoadFromStream reads it back in the same order.
            PersistEntitySerializer.WritePersistEntity(ActorSkill, stream);
        }

        /// <summary>
        /// Чтение из потока
        /// </summary>
        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            ActorSkill = PersistEntitySerializer.ReadPersistEntity<ActorSkill>(stream);
        }
    }
}

/*
 * Builds wrapper objects around content entities. Each wrapper is created through
 * Repository.Game.RootDB, usually also saved, then given its entity and initiator and resolved.
 * WrapEffect picks the effect wrapper class from the effect's EffectType. Action wrappers have
 * their prerequisites resolved before being returned. Flags let callers choose whether a wrapper
 * is saved and whether Resolve runs, and the shorter overloads only fill in defaults for those
 * flags.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Wrappers
{
    [Serializable]
    public static class WrapperProvider
    {
        /// <summary>
        /// Throws for any T derived from EffectEx (IsSubclassOf is false for EffectEx itself).
        /// Other types are wrapped with autoResolve true, so the result has both its prerequisites
        /// and itself resolved.
        /// </summary>
        public static T WrapActionBaseEntity<T>(PersistEntity initiator, PersistEntity entity) where T : PrerequisiteWrapperBase
        {
            var typeT = typeof(T);
            var typeEffectEx = typeof(EffectEx);

            if (typeT.IsSubclassOf(typeEffectEx))
            {
                throw new Exception("DEV: WrapEntity<EffectEx> or SubClassOf EffectEx");
            }

            return WrapActionBaseEntity<T>(initiator, entity, true);
        }

        /// <summary>
        /// Creates a saved roll wrapper and sets its default effect from defaultTarget, its owning
        /// action and its initiator. Only then does it call Resolve.
        /// </summary>
        public static RollEffectRelationEx WrapRoll(PersistEntity initiator, RollEffectRelation roll, PrerequisiteWrapperBase action, DefaultTarget defaultTarget)
        {
            var rollEx = Create<RollEffectRelationEx>(roll);
            rollEx.SetDefaultEffectEx(defaultTarget);
            rollEx.Owner = action;
            rollEx.Initiator = initiator;

            rollEx.Resolve();

            return rollEx;
        }

        /// <summary>
        /// Chooses the EffectEx subclass that matches effect.EffectType; e.g. EffectType.Combat
        /// gives a CombatEffectEx, and any type not listed falls back to a plain EffectEx. Every
        /// result is saved, receives the initiator, the owning action and the effect's Magnitude,
        /// and is resolved last.
        /// </summary>
        public static EffectEx WrapEffect(PersistEntity initiator, Effect effect, PrerequisiteWrapperBase action)
        {
            EffectEx ret;

            if (effect.EffectType == EffectType.AddEffect)
            {
                ret = Create<AddEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Astrology)
            {
                ret = Create<AstrologyEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Artifice)
            {
                ret = Create<ArtificeEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Combat)
            {
                ret = Create<CombatEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Compete)
            {
                ret = Create<CompeteEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Enchant)
            {
                ret = Create<EnchantEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Expand)
            {
                ret = Create<ExpandEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Explore)
            {
                ret = Create<ExploreEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Favor)
            {
                ret = Create<FavorEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Gambit)
            {
                ret = Create<GambitEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Increase)
            {
                ret = Create<IncreaseEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Inform)
            {
                ret = Create<InformEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Purchase)
            {
                ret = Create<PurchaseEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Reference)
            {
                ret = Create<ReferenceEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Research)
            {
                ret = Create<ResearchEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Rimbal)
            {
                ret = Create<RimbalEffectEx>(effect);
            }
            else if (effect.EffectType == EffectType.Set)
            {
                ret = Create<SetEffectEx>(effect);
            }
            else
            {
                ret = Create<EffectEx>(effect);
            }

            ret.Initiator = initiator;
            ret.Owner = action;
            ret.Magnitude = effect.Magnitude;

            ret.Resolve();

            return ret;
        }

        /// <summary>
        /// Creates a saved wrapper for entity and sets the initiator. Prerequisites are always
        /// resolved, but Resolve runs only when autoResolve is true; the scheduler passes false, so
        /// its special actions stay unresolved.
        /// </summary>
        public static T WrapActionBaseEntity<T>(PersistEntity initiator, PersistEntity entity, bool autoResolve) where T:  PrerequisiteWrapperBase, IPrerequisitedWrapper
        {
            T ret = Create<T>(entity);

            if (ret != null)
            {
                ret.Initiator = initiator;
            }

            ret.ResolvePrerequisite();

            if (autoResolve)
            {
                ret.Resolve();
            }

            return ret;
        }

        /// <summary>
        /// Wraps each entity in list order through the two-argument WrapActionBaseEntity, so every
        /// item is saved and resolved and the EffectEx check applies; an empty input gives an empty
        /// list.
        /// </summary>
        public static List<T> WrapEntityList<T>(Character initiator, List<PersistEntity> entities)
            where T :  PrerequisiteWrapperBase
        {
            List<T> list = new List<T>();

            foreach (var entity in entities)
            {
                list.Add(WrapActionBaseEntity<T>(initiator, entity));
            }

            return list;
        }

        private static T Create<T>(PersistEntity entity) where T : WrapperBase
        {
            return Create<T>(entity, true);
        }

        /// <summary>
        /// needSave picks CreateAndSaveObject or CreateObject on the game's RootDB, and the entity
        /// is assigned after the object exists. The one-argument overload always saves.
        /// </summary>
        private static T Create<T>(PersistEntity entity, bool needSave) where T : WrapperBase
        {
            T ret = needSave ? Repository.Game.RootDB.CreateAndSaveObject<T>() : Repository.Game.RootDB.CreateObject<T>();

            ret.Entity = entity;

            return ret;
        }

        public static PrerequisiteEx WrapPrerequisite(PersistEntity initiator, Prerequisite prerequisite)
        {
            return WrapPrerequisite(initiator, prerequisite, true);
        }

        /// <summary>
        /// Returns null for a null prerequisite or one without items, so callers must accept null.
        /// Otherwise the wrapper, saved only when needSave is true, receives the initiator and is
        /// resolved.
        /// </summary>
        public static PrerequisiteEx WrapPrerequisite(PersistEntity initiator, Prerequisite prerequisite, bool needSave)
        {
            if (prerequisite == null || prerequisite.Items.Count == 0)
            {
                return null;
            }

            PrerequisiteEx ret = Create<PrerequisiteEx>(prerequisite, needSave);
            ret.Initiator = initiator;
            ret.Resolve();

            return ret;
        }

        public static T WrapOtherEntity<T>(PersistEntity initiator, PersistEntity entity) where T : WrapperBase
        {
            return WrapOtherEntity<T>(initiator, entity, true);
        }

        /// <summary>
        /// Creates a saved wrapper of any WrapperBase type, sets the initiator, and resolves it
        /// only when needResolve is true; the two-argument overload passes true.
        /// </summary>
        public static T WrapOtherEntity<T>(PersistEntity initiator, PersistEntity entity, bool needResolve) where T : WrapperBase
        {
            T ret = Create<T>(entity);

            ret.Initiator = initiator;

            if (needResolve)
            {
                ret.Resolve();
            }

            return ret;
        }
    }
}

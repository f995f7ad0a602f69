/*
 * Gives static access to the active RootObject through Game and forwards object lookups to its
 * RootDB, so every query here needs Game to be set first. InitializeRootObject builds each game
 * system in a fixed order, attaches it to the root by property name and, when asked, initializes
 * it at once and raises SystemInitialized. InitializeMediaSystem starts music on a thread-pool
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Telmero.AI;
using Telmero.Allowance;
using Telmero.GameSystems;
using Telmero.Scheduler;
using Common;
using ContentModel;
using Storage;

namespace Telmero.Storage
{
    [Serializable]
    public class Repository
    {
        private class MediaSystemInitializeValues
        {
            public RootObject RootObject;
        }

        public static readonly Version ImmutableVersion = new Version(1, 0, 8, 1);
        /// <summary>
        /// Backing field for Game, shared by every caller in the process; the lookups below
        /// dereference it without a null check.
        /// </summary>
        private static RootObject _rootObject;

        public static event EventHandler SystemInitialized;

        public static RootObject Game
        {
            get { return _rootObject; }
            set { _rootObject = value; }
        }

        public static PersistEntity GetObject(Guid guid)
        {
            return _rootObject.RootDB.GetObject(guid);
        }

        /// <summary>
        /// Any exception, from a malformed or null string in the Guid constructor or from the
        /// lookup itself, is swallowed and becomes null, so callers cannot tell a bad string from a
        /// missing object.
        /// </summary>
        public static PersistEntity GetObjectByStringGuid(string guid)
        {
            try
            {
                return GetObject(new Guid(guid));
            }
            catch
            {
            }
            return null;
        }

        public static List<PersistEntity> GetList(Type objectType)
        {
            return _rootObject.RootDB.GetList(objectType);
        }

        public static List<PersistEntity> GetList(Type objectType, Filter filter)
        {
            return _rootObject.RootDB.GetList(objectType, filter);
        }

        public static List<PersistEntity> GetList(Type objectType,
                                                  FilterCollectionDelegate filterFunction)
        {
            return _rootObject.RootDB.GetList(objectType, filterFunction);
        }

        public static List<T> GetList<T>(FilterCollectionDelegate filterFunction)
            where T : PersistEntity
        {
            return _rootObject.RootDB.GetList<T>(filterFunction);
        }

        public static List<T> GetList<T>()
            where T : PersistEntity
        {
            return GetList<T>(null);
        }

        public static T FindObject<T>(FilterCollectionDelegate filterFunction)
            where T : PersistEntity
        {
            return _rootObject.RootDB.FindObject<T>(filterFunction);
        }

        public static void InitializeRootObject(RootObject rootObject, bool initSystems)
        {
            if (initSystems)
            {
                // RootDB is initialized before any system is created, so it is ready when the
                // systems below run Initialize.
                rootObject.RootDB.Initialize();
            }

            // Order matters when initSystems is true: each system runs Initialize before the ones
            // after it are assigned, so an Initialize can lean only on systems earlier in this
            // list. The Initialize methods of FamiliarSystem and PurchaseSystem go through
            // Repository.Game, not rootObject, so they see this root only when Game already refers
            // to it.
            InitializeSystem<DateAndTimeSystem>(rootObject, "DateAndTimeSystem", initSystems);

            InitializeSystem<SystemObjects>(rootObject, "SystemObjects", initSystems);
            InitializeSystem<ResolvingSystem>(rootObject, "ResolvingSystem", initSystems);
            InitializeSystem<ActionScheduler>(rootObject, "ActionScheduler", initSystems);
            InitializeSystem<ActionSystem>(rootObject, "ActionSystem", initSystems);
            InitializeSystem<AbilitySystem>(rootObject, "AbilitySystem", initSystems);
            InitializeSystem<AllowanceSystem>(rootObject, "AllowanceSystem", initSystems);
            InitializeSystem<ArtificingSystem>(rootObject, "ArtificingSystem", initSystems);
            InitializeSystem<AstrologySystem>(rootObject, "AstrologySystem", initSystems);
            InitializeSystem<PrerequisiteSystem>(rootObject, "PrerequisiteSystem", initSystems);
            InitializeSystem<CharacterSystem>(rootObject, "CharacterSystem", initSystems);
            InitializeSystem<ChargeSystem>(rootObject, "ChargeSystem", initSystems);
            InitializeSystem<ClazzSystem>(rootObject, "ClazzSystem", initSystems);
            InitializeSystem<CliqueSystem>(rootObject, "CliqueSystem", initSystems);
            InitializeSystem<CompeteSystem>(rootObject, "CompeteSystem", initSystems);
            InitializeSystem<EffectSystem>(rootObject, "EffectSystem", initSystems);
            InitializeSystem<EmotionSystem>(rootObject, "EmotionSystem", initSystems);
            InitializeSystem<EnchantSystem>(rootObject, "EnchantSystem", initSystems);
            InitializeSystem<ExamSystem>(rootObject, "ExamSystem", initSystems);
            InitializeSystem<InformationSystem>(rootObject, "InformationSystem", initSystems);
            InitializeSystem<InventorySystem>(rootObject, "InventorySystem", initSystems);
            InitializeSystem<GiftSystem>(rootObject, "GiftSystem", initSystems);
            InitializeSystem<GraduationSystem>(rootObject, "GraduationSystem", initSystems);
            InitializeSystem<PurchaseSystem>(rootObject, "PurchaseSystem", initSystems);
            InitializeSystem<PreventSystem>(rootObject, "PreventSystem", initSystems);
            InitializeSystem<SpellSystem>(rootObject, "SpellSystem", initSystems);
            InitializeSystem<StorySystem>(rootObject, "StorySystem", initSystems);
            InitializeSystem<SkillSystem>(rootObject, "SkillSystem", initSystems);
            InitializeSystem<StressSystem>(rootObject, "StressSystem", initSystems);
            InitializeSystem<WeatherSystem>(rootObject, "WeatherSystem", initSystems);
            InitializeSystem<FamiliarSystem>(rootObject, "FamiliarSystem", initSystems);
            InitializeSystem<FavorSystem>(rootObject, "FavorSystem", initSystems);
            InitializeSystem<FeedbackSystem>(rootObject, "FeedbackSystem", initSystems);
            InitializeSystem<LockSystem>(rootObject, "LockSystem", initSystems);
            InitializeSystem<MonsterSystem>(rootObject, "MonsterSystem", initSystems);
            InitializeSystem<VisitSystem>(rootObject, "VisitSystem", initSystems);
            InitializeSystem<RimbalSystem>(rootObject, "RimbalSystem", initSystems);
            InitializeSystem<RelationshipSystem>(rootObject, "RelationshipSystem", initSystems);
            InitializeSystem<ReprimandSystem>(rootObject, "ReprimandSystem", initSystems);
            InitializeSystem<ResearchSystem>(rootObject, "ResearchSystem", initSystems);
            InitializeSystem<RollSystem>(rootObject, "RollSystem", initSystems);
            InitializeSystem<VendettaSystem>(rootObject, "VendettaSystem", initSystems);
            InitializeSystem<DeusExMachinaSystem>(rootObject, "DeusExMachinaSystem", initSystems);
            InitializeSystem<AISystem>(rootObject, "AISystem", initSystems);
            InitializeSystem<CombatSystem>(rootObject, "CombatSystem", initSystems);
            InitializeSystem<DuelSystem>(rootObject, "DuelSystem", initSystems);
            InitializeSystem<StatisticSystem>(rootObject, "StatisticSystem", initSystems);
            InitializeSystem<CharacterCreationSystem>(rootObject, "CharacterCreationSystem", initSystems);
        }

        /// <summary>
        /// A fresh instance is created and passed to ReflectionHelper.SetValue under propertyName
        /// in both modes. Only when initSystem is true does Initialize run and SystemInitialized
        /// fire, once per system.
        /// </summary>
        private static void InitializeSystem<T>(RootObject rootObject, string propertyName, bool initSystem)
            where T : BaseSystem, new()
        {
            var baseSystem = new T();
            ReflectionHelper.SetValue(rootObject, propertyName, baseSystem);
            if (initSystem)
            {
                baseSystem.Initialize();
                OnSystemInitialized();
            }
        }

        public static void InitializeMediaSystem(RootObject rootObject)
        {
            // Returns at once; the music setup runs later on a pool thread.
            ThreadPool.QueueUserWorkItem(InitMediaSystem);
        }

        private static string WrapCommas(string text)
        {
            // Wraps text in double quotes, so abc becomes "abc"; quotes already inside the text
            // are left as they are.
            return string.Format("\"{0}\"", text);
        }

        protected static void OnSystemInitialized()
        {
            // The null check skips raising when nothing is subscribed; the sender is null because
            // the event is static.
            if (SystemInitialized != null)
            {
                SystemInitialized(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The music list is initialized before the playlist starts; this runs on the thread-pool
        /// thread queued by InitializeMediaSystem.
        /// </summary>
        private static void InitMediaSystem(object state)
        {
            // init music
            MediaSystem.InitMusicList();

            // start playlist
            MediaSystem.StartPlaylist();
        }
    }
}

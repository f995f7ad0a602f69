/*
 * Maps a query to a StatisticKey. The static constructor fills a two-level table once, keyed first
 * by the full name of the queried type and then by the full type name of the entity the query
 * starts from. GetKey first honours an explicit key name carried by the query, parsing it as a
 * StatisticKey, and otherwise looks the pair up in the table. A miss, null input or unparsable
 * name gives StatisticKey.Unknown. The table is written only during type initialization, so later
 * calls only read it.
 */
using System;
using System.Collections.Generic;
using Telmero.Statistic;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
    using Ability = ContentModel.Ability;
    [Serializable]
    public static class ResolverKeyHelper
    {
        /// <summary>
        /// The outer key is the full name of the queried type, for example ContentModel.Location's.
        /// The inner key is a full type name that PersistEntity.ObjectType is compared against.
        /// Several inner keys can share one StatisticKey.
        /// </summary>
        private static Dictionary<string, Dictionary<string, StatisticKey>> _keys;

        /// <summary>
        /// Runs once, before the first GetKey call, so the table is complete whenever it is read.
        /// An exception here, such as a key repeated inside one of the initializers below, makes
        /// every later use of the class throw TypeInitializationException.
        /// </summary>
        static ResolverKeyHelper()
        {
            _keys = new Dictionary<string, Dictionary<string, StatisticKey>>();
            Initialize();
        }

        /// <summary>
        /// When the query's Type is set and an entity is given, the result is the parsed explicit
        /// key if the query names one, else the table entry for that pair, else Unknown. Example: a
        /// Location query for an entity whose ObjectType is Region's full name gives
        /// regionLocationStats, for a Player it gives locationStats, and for a Monster it gives
        /// Unknown.
        /// </summary>
        public static StatisticKey GetKey(QueryResolveType queryType, PersistEntity entity)
        {
            Type objType = queryType.Type;
            // This check comes before the key name, so even an explicit key is ignored when Type
            // or entity is null.
            if (objType == null || entity == null)
            {
                return StatisticKey.Unknown;
            }
            // A non-empty key name wins over the table, even when the table has an entry for the
            // pair. A null Key also passes this test; Enum.Parse then throws, the catch swallows
            // it, and the result stays Unknown.
            if (queryType.Key != string.Empty)
            {
                StatisticKey result = StatisticKey.Unknown;
                try
                {
                    // This Enum.Parse overload is case-sensitive. It accepts a member name, a
                    // comma-separated list of names or a number, and a numeric string such as
                    // "999" parses to that value whether or not StatisticKey defines it.
                    result = (StatisticKey)Enum.Parse(typeof(StatisticKey), queryType.Key);
                }
                catch
                {
                }
                return result;
            }
            string typeName = objType.FullName;
            // Takes two lookups: the queried type must have a row, and the entity's ObjectType
            // string must exactly equal one of that row's full type names. A short name or
            // different casing misses and falls through to Unknown.
            if(_keys.ContainsKey(typeName))
            {
                string entityType = entity.ObjectType;
                if(_keys[typeName].ContainsKey(entityType))
                {
                    return _keys[typeName][entityType];
                }
            }

            return StatisticKey.Unknown;
        }

        private static void Initialize()
        {
            // Each block below sets one queried type's row through the indexer, so a second block
            // for the same type would replace the first. Inside a row, the collection initializer
            // calls Add, which throws on a repeated entity type.
            string queriedTypeName = null;

            // Written fully qualified because using System also brings System.Attribute into
            // scope, and the bare name would be ambiguous.
            queriedTypeName = typeof(ContentModel.Attribute).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                              {
                                                    {typeof(Player).FullName, StatisticKey.attributeStats},
                                                    {typeof(Student).FullName, StatisticKey.attributeStats}
                                              };
            // Study is reachable only from a Clazz entity, and Merit in the next row only from a
            // College.
            queriedTypeName = typeof(Study).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Clazz).FullName, StatisticKey.studyStats}
                                                        };
            queriedTypeName = typeof(Merit).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(College).FullName, StatisticKey.meritStats}
                                                        };
            queriedTypeName = typeof(Palette).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                    {
                                                            {typeof(Player).FullName, StatisticKey.paletteStats},
                                                            {typeof(Student).FullName, StatisticKey.paletteStats}
                                                    };
            queriedTypeName = typeof(Location).FullName;
            // Region is the one owner in this row with its own key; Player and Student share
            // locationStats.
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Player).FullName, StatisticKey.locationStats},
                                                            {typeof(Student).FullName, StatisticKey.locationStats},
                                                            {typeof(Region).FullName, StatisticKey.regionLocationStats}
                                                        };
            // Both owners, MonsterType and Location, map to the same monsterStats key.
            queriedTypeName = typeof(Monster).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                       {
                                                          {typeof(MonsterType).FullName, StatisticKey.monsterStats},
                                                          {typeof(Location).FullName, StatisticKey.monsterStats}
                                                       };
            // Familiar is keyed from Student and Player and also from FamiliarType and BreedType
            // entities, all under familiarStats.
            queriedTypeName = typeof(Familiar).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Student).FullName, StatisticKey.familiarStats},
                                                            {typeof(Player).FullName, StatisticKey.familiarStats},
                                                            {typeof(FamiliarType).FullName, StatisticKey.familiarStats}, 
                                                            {typeof(BreedType).FullName, StatisticKey.familiarStats}
                                                        };
            // Characters are queried only from Clazz, College and Clique entities, so a Character
            // query that starts from a Student or Player gives Unknown.
            queriedTypeName = typeof(Character).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Clazz).FullName, StatisticKey.characterStats},
                                                            {typeof(College).FullName, StatisticKey.characterStats},
                                                            {typeof(Clique).FullName, StatisticKey.characterStats}
                                                        };
            queriedTypeName = typeof(Instructor).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Clazz).FullName, StatisticKey.instructorStats},
                                                            {typeof(College).FullName, StatisticKey.instructorStats}
                                                        };
            // The Clazz and College rows accept Instructor as the starting entity, while
            // Instructor's own row above is keyed from Clazz and College, so either lookup
            // direction resolves.
            queriedTypeName = typeof(Clazz).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(Student).FullName, StatisticKey.classStats},
                                                            {typeof(Player).FullName, StatisticKey.classStats},
                                                            {typeof(Instructor).FullName, StatisticKey.classStats}
                                                        };
            queriedTypeName = typeof(College).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        { 
                                                            {typeof(Student).FullName, StatisticKey.collegeStats}, 
                                                            {typeof(Player).FullName, StatisticKey.collegeStats}, 
                                                            {typeof(Instructor).FullName, StatisticKey.collegeStats}
                                                        }; 
            // Pheme and Spell share the same three owners, SpellType, Student and Player, and each
            // row has its own key.
            queriedTypeName = typeof(Pheme).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(SpellType).FullName, StatisticKey.phemeStats},
                                                            {typeof(Student).FullName, StatisticKey.phemeStats},
                                                            {typeof(Player).FullName, StatisticKey.phemeStats},
                                                        }; 
            queriedTypeName = typeof(Spell).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(SpellType).FullName, StatisticKey.spellStats},
                                                            {typeof(Student).FullName, StatisticKey.spellStats},
                                                            {typeof(Player).FullName, StatisticKey.spellStats}
                                                        }; 
            // Ability resolves through the alias above the class to ContentModel.Ability. Its row
            // is the widest, with ten owner types all mapped to abilityStats.
            queriedTypeName = typeof(Ability).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        {
                                                            {typeof(ActionType).FullName, StatisticKey.abilityStats},
                                                            {typeof(Student).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Player).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Clazz).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Clique).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(College).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Familiar).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Item).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Location).FullName, StatisticKey.abilityStats}, 
                                                            {typeof(Monster).FullName, StatisticKey.abilityStats}
                                                        }; 
            // Action is qualified because System.Action would otherwise be in scope too. Its row
            // lists the first seven owners of the Ability row, without Item, Location and Monster,
            // all under queryActionStats.
            queriedTypeName = typeof(ContentModel.Action).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        {
                                                            {typeof(ActionType).FullName, StatisticKey.queryActionStats},
                                                            {typeof(Student).FullName, StatisticKey.queryActionStats}, 
                                                            {typeof(Player).FullName, StatisticKey.queryActionStats}, 
                                                            {typeof(Clazz).FullName, StatisticKey.queryActionStats}, 
                                                            {typeof(Clique).FullName, StatisticKey.queryActionStats}, 
                                                            {typeof(College).FullName, StatisticKey.queryActionStats}, 
                                                            {typeof(Familiar).FullName, StatisticKey.queryActionStats},
                                                        }; 

            // The AI table rows from here through GoalAITable, and AIGoal further down, accept
            // only Student as owner, so the same query from a Player gives Unknown.
            queriedTypeName = typeof(AITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            {
                {typeof(Student).FullName, StatisticKey.aitableStats},
            }; 

            queriedTypeName = typeof(PersonalAITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            {
                {typeof(Student).FullName, StatisticKey.aipersonaltableStats},
            }; 

            queriedTypeName = typeof(InterestsAITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            {
                {typeof(Student).FullName, StatisticKey.aiinterestsStats},
            }; 

            queriedTypeName = typeof(StudiesAITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            {
                {typeof(Student).FullName, StatisticKey.aistudiesStats},
            }; 

            queriedTypeName = typeof(VendettaAITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            {
                {typeof(Student).FullName, StatisticKey.aivendettaStats},
            }; 

            
            queriedTypeName = typeof(GoalAITable).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(Student).FullName, StatisticKey.goalAITableStats},
                                                        };                         

            // AIEffect is looked up from the tables themselves rather than from a Student: all six
            // AI table types above map to aiEffectStats.
            queriedTypeName = typeof(AIEffect).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
            { 
               {typeof(GoalAITable).FullName, StatisticKey.aiEffectStats},
               {typeof(AITable).FullName, StatisticKey.aiEffectStats},
               {typeof(PersonalAITable).FullName, StatisticKey.aiEffectStats},
               {typeof(InterestsAITable).FullName, StatisticKey.aiEffectStats},
               {typeof(StudiesAITable).FullName, StatisticKey.aiEffectStats},
               {typeof(VendettaAITable).FullName, StatisticKey.aiEffectStats},
            };

            queriedTypeName = typeof(AIGoal).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey>
                                                        { 
                                                            {typeof(Student).FullName, StatisticKey.aiGoalStats},
                                                        }; 

            // Skill accepts Familiar and Monster owners as well as Student and Player.
            queriedTypeName = typeof(Skill).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(Student).FullName, StatisticKey.skillStats},
                                                            {typeof(Player).FullName, StatisticKey.skillStats},
                                                            {typeof(Familiar).FullName, StatisticKey.skillStats},
                                                            {typeof(Monster).FullName, StatisticKey.skillStats}
                                                        }; 
            // Item is queried only from an ItemType; ItemInstance, in the next row, is queried
            // from a Location, Player or Student.
            queriedTypeName = typeof(Item).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(ItemType).FullName, StatisticKey.itemStats},
                                                        }; 
            queriedTypeName = typeof(ItemInstance).FullName;
            _keys[queriedTypeName] = new Dictionary<string, StatisticKey> 
                                                        { 
                                                            {typeof(Location).FullName, StatisticKey.itemInstanceStats},
                                                            {typeof(Player).FullName, StatisticKey.itemInstanceStats},
                                                            {typeof(Student).FullName, StatisticKey.itemInstanceStats},
                                                        };
        }
    }
}

/*
 * Builds and filters candidate entity lists for a selection query. GetList first branches on
 * whether a context entity is given. Without one, named query keys pick lists from game systems,
 * and any other key falls back to the query's resolve type. With one, the keys derive the list
 * from that entity, its actor skills or its statistics. FilterByConditions is a separate step that
 * removes destroyed entities and, during a combat, anything not taking part in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.GameSystems;
using ContentModel;

namespace Telmero.Resolving
{
    [Serializable]
    public static class EntityListHelper
    {
        /// <summary>
        /// Returns an empty list for keys this method does not handle in the entity branch. It
        /// returns null only in the empty-key statistics case, when no statistic key or no
        /// statistics exist; callers have to tell null apart from empty.
        /// </summary>
        public static IList<PersistEntity> GetList( PersonalizedActor initiator, PersistEntity entity, global::Storage.Query selectionQuery )
        {
            IList<PersistEntity> resultList = new List<PersistEntity>();

            // The resolve type is read before the key checks, but it is only used by the
            // type-based fallbacks at the end of the entity-less branch.
            Type listType = selectionQuery.QueryResolveType.Type;

            // Значит hardcode селекшен
            if( entity == null )
            {
                #region HardCode selection schemas
                if( selectionQuery.QueryResolveType.Key == "ChildSkills" )
                {
                    // Without a context entity, "ChildSkills" means every skill in the repository
                    // that has a Parent, which excludes root skills.
                    resultList = ( IList<PersistEntity> )Telmero.Storage.Repository.GetList( typeof( Skill ), new Telmero.Storage.Filter( new Telmero.Storage.Condition( "Parent", Telmero.Storage.ConditionOperation.IsNotNull, null ) ) );
                }
                else if( selectionQuery.QueryResolveType.Key == "Rivals" )
                {
                    // A non-Character initiator falls through and gets the empty list created
                    // above. The initiator itself is excluded even if it appears among its own
                    // rivals.
                    if( initiator is Character )
                    {
                        var adapter = Telmero.Storage.Repository.Game.CharacterSystem.GetCharacterSystemAdapter( ( Character )initiator );

                        foreach( var rival in adapter.Rivals )
                        {
                            if( rival != initiator ) resultList.Add( rival );
                        }

                        return resultList;
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "Attributes" )
                {
                    // The seven core attributes always come from SystemObjects, in this fixed
                    // order.
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.CharmAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.FinesseAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.FitnessAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.InsightAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.IntelligenceAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.LuckAttribute );
                    resultList.Add( Telmero.Storage.Repository.Game.SystemObjects.StrengthAttribute );

                }
                    
                else if( selectionQuery.QueryResolveType.Key == "AllCliquesExcludeSelf" )
                {
                    // With no initiator, every clique is returned. A Character gets the cliques it
                    // does not belong to, and any other initiator type gets none.
                    if( initiator == null )            
                    {                                    
                        resultList = ( IList<PersistEntity> )Telmero.Storage.Repository.Game.CliqueSystem.Cliques;
                    }
                    else if( initiator is Character )
                    {
                        resultList = new List<PersistEntity>();
                        foreach( Clique clique in Telmero.Storage.Repository.Game.CliqueSystem.Cliques )
                        {
                            if( !clique.Contains( (Character)initiator ) )
                            {
                                resultList.Add( clique );
                            }
                        }
                    }
                    else
                    {
                        resultList = new List<PersistEntity>();
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "AllCliques" )
                {
                    resultList = ( IList<PersistEntity> )Telmero.Storage.Repository.Game.CliqueSystem.Cliques;
                }
                else if( selectionQuery.QueryResolveType.Key == "RivalCliques" )
                {
                    if( initiator is Character )
                    {
                        resultList = new List<PersistEntity>();
                        var adapter = Telmero.Storage.Repository.Game.CharacterSystem.GetCharacterSystemAdapter( ( Character )initiator );

                        // Each rival's clique is added once. Example: rivals in cliques A, A and B
                        // give [A, B]; rivals without a clique are skipped.
                        foreach( Character rival in adapter.Rivals )
                        {
                            Clique clique = rival.Clique;

                            if( clique != null && !resultList.Contains( rival.Clique ) )
                            {
                                resultList.Add( clique );
                            }
                        }
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "SelfClique" )
                {
                    if( initiator is Character )
                    {
                        Character initiatorAsCharacter = ( Character )initiator;

                        if( initiatorAsCharacter.Clique != null )
                        {
                            // The list is left empty when the initiator has no clique.
                            resultList = new List<PersistEntity> { initiatorAsCharacter.Clique };
                        }
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "PlayerClique" )
                {
                    // The initiator only has to be a Character here; the clique returned is always
                    // that of the game's player.
                    if( initiator is Character )
                    {
                        Character player = ( Character )Telmero.Storage.Repository.Game.SystemObjects.Player;

                        if( player.Clique != null )
                        {
                            resultList = new List<PersistEntity> { player.Clique };
                        }
                    }
                }
                else if( listType.FullName == "ContentModel.Clique" )
                {
                    resultList = ( IList<PersistEntity> )Telmero.Storage.Repository.Game.CliqueSystem.Cliques;
                }
                else if( listType.FullName == "ContentModel.Adventure" )
                {
                    resultList = Telmero.Storage.Repository.Game.StorySystem.GetPossibleAdventuresForCurrentDate( Telmero.Storage.Repository.Game.SystemObjects.Player ).OfType<PersistEntity>().ToList();
                }
                
                else
                {
                    // Any other type lists every stored object of that type.
                    resultList = Telmero.Storage.Repository.GetList( listType );
                }

                #endregion
            }
            else
            {
                if( selectionQuery.QueryResolveType.Key == "CollegeFamiliars" )
                {
                    // This collects the familiar of each student of the college; students without
                    // a familiar add nothing.
                    if( entity is College )
                    {
                        var students = ( ( College )entity ).Students;

                        foreach( Character student in students )
                        {
                            if( student.Familiar != null ) resultList.Add( student.Familiar );
                        }
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "SelfClique" )
                {
                    if( initiator is Character )
                    {
                        // Here the initiator's clique is added without the null check used in the
                        // entity-less branch.
                        resultList.Add( ( (Character)initiator ).Clique );
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "PlayerClique" )
                {
                    if( initiator is Character )
                    {
                        // A Player initiator uses its own clique; any other Character gets the
                        // game player's clique.
                        if( initiator is Player )
                        {
                            resultList.Add( ((Character)initiator).Clique );
                        }
                        else
                        {
                            resultList.Add( ( (Character)Telmero.Storage.Repository.Game.SystemObjects.Player ).Clique );
                        }
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == "ChildSkills" )
                {
                    // For a Skill template, its child skills are listed. For an ActorSkill, the
                    // SkillSystem supplies that actor's child actor skills.
                    if( entity is Skill )
                    {
                        var skillList = ( (Skill)entity ).ChildSkills;

                        foreach( Skill skill in skillList ) resultList.Add( skill );
                    }
                    else if( entity is ActorSkill )
                    {
                        var actorSkillList = Telmero.Storage.Repository.Game.SkillSystem.GetChildActorSkills( ((ActorSkill)entity).Actor, ((ActorSkill)entity).Skill );

                        foreach( ActorSkill actorSkill in actorSkillList ) resultList.Add( actorSkill );
                    }
                }
                else if( selectionQuery.QueryResolveType.Key == string.Empty )
                {
                    // An empty key means a statistic lookup: the key is derived from the resolve
                    // type and the entity, and the values come from that entity's statistics.
                    Telmero.Statistic.StatisticKey key = ResolverKeyHelper.GetKey( selectionQuery.QueryResolveType, entity );

                    if( key == Telmero.Statistic.StatisticKey.Unknown ) return null;

                    Telmero.Statistic.EntityStatistic entityStatistic = Telmero.Storage.Repository.Game.StatisticSystem.GetEntityStatistic( entity );

                    if( entityStatistic == null ) return null;

                    resultList = entityStatistic.GetValues( key );
                }
            }

            return resultList;
        }

        /// <summary>
        /// Destroyed entities are always removed; the combat filter applies only while a combat is
        /// running.
        /// </summary>
        public static IList<PersistEntity> FilterByConditions( IList<PersistEntity> list )
        {
            // Фильтрация списка
            list = PersistEntity.FilterDestroyed( list );

            if( Telmero.Storage.Repository.Game.CombatSystem.IsCombat )
            {
                list = EntityListHelper.FilterByCombatContext( list );
            }

            return list;
        }


        /// <summary>
        /// The type of the first element decides the filter, so the list is expected to hold one
        /// kind of entity. An empty list, or one whose first element is not a Familiar, Monster or
        /// Character, is returned unchanged.
        /// </summary>
        private static IList<PersistEntity> FilterByCombatContext( IList<PersistEntity> list )
        {
            if( list.Count == 0 ) return list;

            var firstElement = list[0];

            if( firstElement is Familiar )
            {
                // Iterating backwards keeps the indices still to be visited valid while RemoveAt
                // shifts later items. Example: [A, B, C] with A as challenger and C as challenged
                // becomes [A, C].
                for( int i = list.Count - 1; i >= 0; i-- )
                {
                    if( ( Telmero.Storage.Repository.Game.CombatSystem.CurrentCombat.Challenger.GetFamiliar() != list[i] ) &&
                        ( Telmero.Storage.Repository.Game.CombatSystem.CurrentCombat.Challenged.GetFamiliar() != list[i] ) )
                        list.RemoveAt(i);
                }
            }
            else if( firstElement is Monster || firstElement is Character )
            {
                for( int i = list.Count - 1; i >= 0; i-- )
                {
                    if( (Telmero.Storage.Repository.Game.CombatSystem.CurrentCombat.Challenger.Actor != list[i] ) &&
                        ( Telmero.Storage.Repository.Game.CombatSystem.CurrentCombat.Challenged.Actor != list[i] ) )
                        list.RemoveAt( i );
                }
            }

            return list;
        }
    }
}

/*
 * Keeps one EntityStatistic per entity and creates it lazily on first request. DeusExMachina
 * entities never get one. Update refreshes shared timers and then every statistic. Initialize
 * first runs the character, familiar, monster, inventory and lock systems over all stored entities
 * of their kinds, and then calls Update. The map is saved and loaded as one dictionary.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;
using Telmero.Statistic;

namespace Telmero.GameSystems
{
	[Serializable]
	public class StatisticSystem: BaseSystem
	{
		/// <summary>
		/// Keyed by the entity object. Lookups in GetEntityStatisticList compare Guids instead, so
		/// they can return several statistics for one Guid.
		/// </summary>
		private Dictionary< PersistEntity, EntityStatistic > _entityStatistic = new Dictionary< PersistEntity, EntityStatistic >();
		
		public int GetEntityValue( PersistEntity entity, StatisticKey key )
		{
			EntityStatistic statistic = GetEntityStatistic( entity );
			return statistic != null ? statistic.GetValue( key ) : 0;
		}
		
		public List< EntityStatistic > GetEntityStatisticList( PersistEntity entity )
		{
			if( entity is DeusExMachina )
				return new List< EntityStatistic >();
				
			List< EntityStatistic > list = new List< EntityStatistic >();

			foreach( KeyValuePair< PersistEntity, EntityStatistic > pair in _entityStatistic )
			{
				if( pair.Key.Guid == entity.Guid )
					list.Add( pair.Value );
			}
			
			return list;
		}

		/// <summary>
		/// Under a lock on the dictionary's SyncRoot, a missing entry is created in RootDB, linked
		/// to the entity, stored and updated once. The final read happens outside the lock.
		/// </summary>
		public EntityStatistic GetEntityStatistic( PersistEntity entity )
		{
			if( entity is DeusExMachina )
				return null;
				
			lock( ( ( System.Collections.ICollection )_entityStatistic ).SyncRoot )
			{
				if( !_entityStatistic.ContainsKey( entity ) )
				{
					var statistic = Repository.Game.RootDB.CreateAndSaveObject< EntityStatistic >();
					
					statistic.Entity = entity;
					
					_entityStatistic[ entity ] = statistic;
					
					statistic.Update();
				}
			}
			
			return _entityStatistic[ entity ];
		}
		
		public void Update()
		{
			EntityStatistic.UpdateTimers();
			
			// Copies the values first, so the loop does not enumerate the dictionary itself while
			// statistics update.
			var statisticList = new List< EntityStatistic >( _entityStatistic.Values );

			for( int i = 0; i < statisticList.Count; i++ )
			{
				EntityStatistic item = statisticList[ i ];

				if( item != null )
				{
					item.Update( false );
				}
			}
		}
		
		public override void Initialize()
		{
			var list = Repository.GetList( typeof( Student ) );
			
			foreach( Student student in list )
			{
				Repository.Game.CharacterSystem.InitializeCharacter( student );
			}
			
			var flist = Repository.GetList( typeof( Familiar ) );

			foreach( Familiar fam in flist )
			{
				Repository.Game.FamiliarSystem.InitializeFamiliar( fam );
			}
			
			var mlist = Repository.GetList( typeof( Monster ) );
			
			foreach( Monster monster in mlist )
			{
				Repository.Game.MonsterSystem.InitializeMonster( monster );
			}
			
			var itemlist = Repository.GetList( typeof( Item ) );
			
			foreach( Item item in itemlist )
			{
				// Each Initialize run multiplies durability again and resets the maximum to it.
				// For example, 10 becomes 40 with a maximum of 40.
				item.DurabilityMagnitude *= 4;
				item.DurabilityMaximum = item.DurabilityMagnitude;
			}
			
			var iteminstancelist = Repository.GetList( typeof( ItemInstance ) );
			
			foreach( ItemInstance item in iteminstancelist )
			{
				Repository.Game.InventorySystem.InitializeItem( item );
			}
			
			var enchantmentlist = Repository.GetList( typeof( Enchantment ) );
			
			foreach( Enchantment enchantment in enchantmentlist )
			{
				Repository.Game.LockSystem.InitializeEnchantment( enchantment );
			}
	
			Update();
		}
		
		public override void CleanoutObject( object cleanoutObject )
		{
			// Ignores anything that is not a PersistEntity already holding a statistic, so no new
			// statistic is created just to clean it out.
			if( !( cleanoutObject is PersistEntity ) || !_entityStatistic.ContainsKey( ( PersistEntity )cleanoutObject ) )
			{
				return;
			}
			
			EntityStatistic statistic = GetEntityStatistic( ( PersistEntity )cleanoutObject ) as EntityStatistic;
			
			statistic.Cleanout();
			
			_entityStatistic.Remove( ( PersistEntity )cleanoutObject );
		}
		
		public void InitializeVitality( AttributedActor actor )
		{
			// Maximum vitality is twice Power, so Power 7 gives 14, and the level starts full at
			// that maximum.
			actor.VitalityMaximum = actor.GetAttributeValue( AttributeType.Power ) * 2;
			actor.VitalityLevel = actor.VitalityMaximum;
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			PersistEntitySerializer.ReadDictionary(_entityStatistic, stream);			
		}
		
		public override void SaveToStream(System.IO.Stream stream)
		{
			PersistEntitySerializer.WriteDictionary(_entityStatistic, stream);
		}
	}
}

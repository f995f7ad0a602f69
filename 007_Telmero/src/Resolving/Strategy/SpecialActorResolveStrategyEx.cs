/*
 * Extends the default resolve strategy with a fallback for special actor nodes. When the base
 * ProcessNodes yields nothing and the last node id maps to a Character, Female or Male selection
 * type, the special node type from ResolveStrategyProvider and that selection type pick a table of
 * node paths. Each path is resolved in order through the game's resolving system, and the first
 * non-null result is returned. Random picks of characters leave out the player and the characters
 * already resolved.
 */
namespace Telmero.Resolving.Strategy {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ContentModel;
	using Rules;
	using Storage;
	using Wrappers;

	[Serializable]
	public class SpecialActorResolveStrategyEx : DefaultResolveStrategyEx	{
 		/// <summary>
 		/// Kind of actor asked for by the last node; None means no special handling.
 		/// </summary>
 		private enum ActorSelectionType : byte {
			None,
			Character,
			Male,
			Female
		}
		/// <summary>
		/// A lazy OfType query over the entities passed in, so it reflects that collection as it
		/// stands each time it is enumerated.
		/// </summary>
		private IEnumerable<Character> _resolvedCharacters;

		/// <summary>
		/// Each inner list is a node path given to SelectionItem.Path, and the lists of a table are
		/// tried in order. Within a family, the Chars, Females and Males tables mostly differ in
		/// their final id, which is one of the ids GetActorSelectionType maps to that selection
		/// type.
		/// </summary>
		private List<List<int>> Random_Chars = new List<List<int> >(){new List<int>(){40001, 40015, 40016}};

		private List<List<int> > Clique_Chars = new List<List<int> >(){new List<int>(){40001, 40015, 40082, 40083, 40084},
														 new List<int>(){40001, 40015, 40104, 40105, 40106},
														 new List<int>(){40001, 40015, 40093, 40094, 40095},
														 new List<int>(){40001, 40015, 40131, 40132, 40004}};
		private List<List<int> > Clique_Females = new List<List <int> >(){new List<int>(){40001, 40015, 40082, 40083, 40085},
														 new List<int>(){40001, 40015, 40104, 40105, 40107},
														 new List<int>(){40001, 40015, 40093, 40094, 40096},
														 new List<int>(){40001, 40015, 40131, 40132, 40005}};
		private List<List<int> > Clique_Males = new List<List<int> >(){new List<int>(){40001, 40015, 40082, 40083, 40086},
													   new List<int>(){40001, 40015, 40104, 40105, 40108},
													   new List<int>(){40001, 40015, 40093, 40094, 40097},
													   new List<int>(){40001, 40015, 40131, 40132, 40006}};
		private List<List<int> > HRShip_Chars = new List<List<int> >(){new List<int>(){40001, 40015, 40029, 40035, 40011, 40004},
														 new List<int>(){40001, 40015, 40016}};
		private List<List<int> > HRShip_Females = new List<List<int> >(){new List<int>(){40001, 40015, 40029, 40035, 40011, 40005},
														 new List<int>(){40001, 40015, 40052, 40053}};
		private List<List<int> > HRShip_Males = new List<List<int> >(){new List<int>(){40001, 40015, 40029, 40035, 40011, 40006},
													   new List<int>(){40001, 40015, 40067, 40068}};
		private List<List<int> > LRShip_Chars = new List<List<int> >(){new List<int>(){40001, 40015, 40131, 40132, 40004},
														 new List<int>(){40001, 40015, 40016}};
		private List<List<int> > LRShip_Females = new List<List<int> >(){new List<int>(){40001, 40015, 40131, 40132, 40005},
														 new List<int>(){40001, 40015, 40052, 40053}};
		private List<List<int> > LRShip_Males = new List<List<int> >(){new List<int>(){40001, 40015, 40131, 40132, 40006},
													   new List<int>(){40001, 40015, 40067, 40068}};
		private List<List<int> > Rival_Chars = new List<List<int> >(){new List<int>(){40001, 40015, 40093, 40094, 40095},
														 new List<int>(){40001, 40015, 40104, 40105, 40106},
														 new List<int>(){40001, 40015, 40082, 40083, 40084},
														 new List<int>(){40001, 40015, 40029, 40035, 40011, 40004}};
		private List<List<int> > Rival_Females = new List<List<int> >(){new List<int>(){40001, 40015, 40093, 40094, 40096},
														 new List<int>(){40001, 40015, 40104, 40105, 40107},
														 new List<int>(){40001, 40015, 40082, 40083, 40085},
														 new List<int>(){40001, 40015, 40029, 40035, 40011, 40005}};
		private List<List<int> > Rival_Males = new List<List<int> >(){new List<int>(){40001, 40015, 40093, 40094, 40097},
													   new List<int>(){40001, 40015, 40104, 40105, 40108},
													   new List<int>(){40001, 40015, 40082, 40083, 40086},
													   new List<int>(){40001, 40015, 40029, 40035, 40011, 40006}};

		public SpecialActorResolveStrategyEx( Character initiator, ResolveRule resolveRule, SelectionInfo selectionInfo,
			IResolverChoiceSelector choiceSelector, PrerequisiteWrapperBase action, EffectEx effectEx,
			ResolveSection resolveSection, IEnumerable<PersistEntity> resolvedEntities )
			: base( initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection ) {
			_resolvedCharacters = resolvedEntities.OfType<Character>();
		}

		public override SelectionItemResolveInfo ProcessNodes()
		{
			// Reads the selection type from the last node as it stands before the base processing
			// runs.
			var selection_type = GetActorSelectionType(_info.LastNodeItem);
			return base.ProcessNodes() ?? ProcessSpecialActorNodes(selection_type);
		}

		/// <summary>
		/// Choice nodes yield no entity in this strategy.
		/// </summary>
		protected override PersistEntity ProcessChoiceNodes(PersistEntity entity, ref NodeItem nodeItem)
		{
			return null;
		}

		protected override PersistEntity GetRandomEntity(PersistEntity entity, NodeItem nodeItem)
		{
			var entityList = GetList(entity, nodeItem.Node);
			if (entityList == null)
				return null;
			// Only the first element is tested, so the whole list is treated as characters when it
			// starts with one.
			if (entityList [0] is Character)
				return RootDB.GetRandomObject (entityList.Except (new PersistEntity[]{Repository.Game.SystemObjects.Player})
														 .Except (_resolvedCharacters.OfType<PersistEntity>()).ToList());
			return RootDB.GetRandomObject(entityList);
		}

		private SelectionItemResolveInfo ProcessSpecialActorNodes(ActorSelectionType selection_type)
		{
			if(selection_type == ActorSelectionType.None)
				return null;
			// Only Clique, HighRelationship, LowRelationship and Rival have path tables; any other
			// special type ends with null.
			var specActorType = ResolveStrategyProvider.GetSpecialStoryNodeType(_info);
			switch (specActorType) {
				case ResolveStrategyProvider.SpecialActorNodeType.Clique:
				case ResolveStrategyProvider.SpecialActorNodeType.HighRelationship:
				case ResolveStrategyProvider.SpecialActorNodeType.LowRelationship:
				case ResolveStrategyProvider.SpecialActorNodeType.Rival:
					return GetSpecialActor(GetSelectionPathArray(specActorType, selection_type));
				default:
					return null;
			}
		}

		/// <summary>
		/// Clique and Rival have no default case, so an unmatched selection type breaks out to the
		/// final null; HighRelationship and LowRelationship fall back to Random_Chars.
		/// </summary>
		private List<List<int> > GetSelectionPathArray(ResolveStrategyProvider.SpecialActorNodeType actorNodeType, ActorSelectionType selection_type)
		{
			switch (actorNodeType) {
			case ResolveStrategyProvider.SpecialActorNodeType.Clique:
				switch(selection_type) {
				case ActorSelectionType.Character:
					return Clique_Chars;
				case ActorSelectionType.Female:
					return Clique_Females;
				case ActorSelectionType.Male:
					return Clique_Males;
				}
				break;
			case ResolveStrategyProvider.SpecialActorNodeType.Rival:
				switch(selection_type) {
				case ActorSelectionType.Character:
					return Rival_Chars;
				case ActorSelectionType.Female:
					return Rival_Females;
				case ActorSelectionType.Male:
					return Rival_Males;
				}
				break;
			case ResolveStrategyProvider.SpecialActorNodeType.HighRelationship:
				switch(selection_type) {
				case ActorSelectionType.Character:
					return HRShip_Chars;
				case ActorSelectionType.Female:
					return HRShip_Females;
				case ActorSelectionType.Male:
					return HRShip_Males;
				default:
					return Random_Chars;
				}	
				break;
			case ResolveStrategyProvider.SpecialActorNodeType.LowRelationship:
				switch(selection_type) {
				case ActorSelectionType.Character:
					return LRShip_Chars;
				case ActorSelectionType.Female:
					return LRShip_Females;
				case ActorSelectionType.Male:
					return LRShip_Males;
				default:
					return Random_Chars;
				}
				break;
			}
			return null;
		}

		private SelectionItemResolveInfo GetSpecialActor(List<List<int> > paths)
		{
			if(paths == null || paths.Count == 0)
				return null;
			int length = paths.Count;
			for (int i = 0; i < length; i++) {
				// Each path is resolved by the game's resolving system as a new selection item,
				// not through this strategy instance.
				var info = Repository.Game.ResolvingSystem.Resolve(new SelectionItem(){Path = paths[i]});
				if(info != null)
					return info;
			}
			return null;
		}

		/// <summary>
		/// Maps four node ids to each selection type; every other id gives None, which turns off
		/// the special fallback.
		/// </summary>
		private ActorSelectionType GetActorSelectionType(NodeItem nodeItem)
		{
			switch (nodeItem.Node.Id) {
				case 40004:
				case 40084:
				case 40095:
				case 40106:
					return ActorSelectionType.Character;
				case 40005:
				case 40085:
				case 40096:
				case 40107:
					return ActorSelectionType.Female;
				case 40006:
				case 40086:
				case 40097:
				case 40108:
					return ActorSelectionType.Male;
				default:
					return ActorSelectionType.None;
			}
		}
	}
}

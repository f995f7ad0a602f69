/*
 * Decides whether one game effect matches another for AI planning by comparing effect type,
 * magnitude and the Subject, Object and Target selections. Selections are compared through
 * SelectionInfo chains, which GetSelectionInfo builds by walking a selection path through its
 * selection tree and then marking General or Concrete. A General selection matches target paths
 * that start with it. A Concrete one matches the same entity, or an entity whose type fits the
 * target's Type node query. A separate path checks whether an effect's Target stands for a given
 * initiator through player, effect owner or type nodes. All members are static and keep no state.
 */
using System;
using ContentModel;
using Storage;
using Telmero.Wrappers;
using Telmero.Resolving;
using Telmero.Storage;

namespace Telmero.AI
{
	public class AIEffectMatchHelper
	{
		/// <summary>
		/// Direction of the AI effect's magnitude, which chooses the comparison rule in IsMatch.
		/// </summary>
		private enum MagnitudeType: byte
		{
			Positive,
			Negative,
			Zero
		}
		
		/// <summary>
		/// Strict match: type and magnitude must be equal, and each selection the source sets with
		/// a non-empty path must be similar to the preference's. Selections the source leaves null
		/// or empty accept anything. Both effects must be non-null, because neither is checked
		/// before use.
		/// </summary>
		public static bool IsPreferenceMatch( Effect sourceEffect, Effect prefEffect )
		{
			if( sourceEffect.EffectType != prefEffect.EffectType )
			{
				return false;
			}
			
			if( sourceEffect.Magnitude != prefEffect.Magnitude )
			{
				return false;
			}
			
			if( sourceEffect.Subject != null )
			{
				if( sourceEffect.Subject.Path.Count > 0 )
				{
					if( !IsSimilar( sourceEffect.Subject, prefEffect.Subject ) )
					{
						return false;
					}
				}
			}
			
			if( sourceEffect.Object != null )
			{
				if( sourceEffect.Object.Path.Count > 0 )
				{
					if( !IsSimilar( sourceEffect.Object, prefEffect.Object ) )
					{
						return false;
					}
				}
			}
			
			if( sourceEffect.Target != null )
			{
				if( sourceEffect.Target.Path.Count > 0 )
				{
					if( !IsSimilar( sourceEffect.Target, prefEffect.Target ) )
					{
						return false;
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Looser match for actions. A null effect never matches, and the action magnitude only has
		/// to reach the AI magnitude in its direction rather than equal it.
		/// </summary>
		public static bool IsMatch( Effect aiEffect, Effect actionEffect )
		{
			if( aiEffect == null || actionEffect == null )
			{
				return false;
			}
			
			if( aiEffect.EffectType != actionEffect.EffectType )
			{
				return false;
			}
			
			MagnitudeType magType = DetermineMagnitudeType( aiEffect.Magnitude );
			int actionMag = actionEffect.Magnitude;
			
			// A positive AI magnitude of 3 accepts action magnitudes of 3 and above, so 2 fails
			// and 5 passes. A negative magnitude of -2 accepts -2 and below, so -1 fails. Zero
			// accepts any non-negative action magnitude.
			switch( magType )
			{
				case MagnitudeType.Zero:
					if( actionMag < 0 )
						return false;
					break;
					
				case MagnitudeType.Positive:
					if( actionMag < aiEffect.Magnitude )
						return false;
					break;
					
				case MagnitudeType.Negative:
					if( actionMag > aiEffect.Magnitude )
						return false;
					break;
			}
			
			if( aiEffect.Subject != null )
			{
				if( aiEffect.Subject.Path.Count > 0 )
				{
					if( !IsSimilar( aiEffect.Subject, actionEffect.Subject ) )
					{
						return false;
					}
				}
			}
			
			if( aiEffect.Object != null )
			{
				if( aiEffect.Object.Path.Count > 0 )
				{
					if( !IsSimilar( aiEffect.Object, actionEffect.Object ) )
					{
						return false;
					}
				}
			}
			
			if( aiEffect.Target != null )
			{
				if( aiEffect.Target.Path.Count > 0 )
				{
					if( !IsSimilar( aiEffect.Target, actionEffect.Target ) )
					{
						return false;
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Identical path strings match at once. Otherwise both paths are resolved, and they match
		/// when their last nodes carry the same entity, or when the target's last node is a Type
		/// node whose query type the source entity satisfies. A null item, an empty path string or
		/// an unresolvable path gives false.
		/// </summary>
		public static bool IsMatch( SelectionItem sourceEffectTarget, SelectionItem targetEffectTarget )
		{
			if( sourceEffectTarget != null && sourceEffectTarget.SelectionPath != string.Empty )
			{
				if( targetEffectTarget != null && targetEffectTarget.SelectionPath != string.Empty )
				{
					if( sourceEffectTarget.SelectionPath == targetEffectTarget.SelectionPath )
					{
						return true;
					}
					
					SelectionInfo sourceInfo = GetSelectionInfo( new SelectionPath( sourceEffectTarget ) );
					SelectionInfo targetInfo = GetSelectionInfo( new SelectionPath( targetEffectTarget ) );
					
					if( sourceInfo != null && targetInfo != null )
					{
						NodeItem targetNodeItem = targetInfo.LastNodeItem;
						NodeItem sorceNodeItem = sourceInfo.LastNodeItem;
						
						if( sorceNodeItem.EntityID == targetNodeItem.EntityID )
						{
							return true;
						}
						
						if( targetNodeItem.Node.NodeType == global::Storage.SelectionNodeType.Type )
						{
							return CheckType( sorceNodeItem, targetNodeItem );
						}
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// True only when the Target path begins with node id 40001, resolves to a chain, and its
		/// last node stands for the initiator as judged by IsInitiatorMatch.
		/// </summary>
		public static bool IsMatch( Effect source, Guid initiatorGuid, PersistEntity ownerOfEffect )
		{
			if( source.Target == null )
			{
				return false;
			}
			
			SelectionPath targetPath = new SelectionPath( source.Target );
			
			if( targetPath.Path.Count == 0 || targetPath.Path[ 0 ] != 40001 )
			{
				return false;
			}
			
			SelectionInfo sourceInfo = GetSelectionInfo( targetPath );
			
			if( sourceInfo == null )
			{
				return false;
			}
			
			return IsInitiatorMatch( sourceInfo, initiatorGuid, ownerOfEffect );
		}
		
		/// <summary>
		/// A null or empty target never matches, and equal paths always match. Otherwise the
		/// source's resolved match type chooses prefix matching (General) or entity and type
		/// matching (Concrete). An unresolvable source gives false.
		/// </summary>
		private static bool IsSimilar( SelectionItem source, SelectionItem targetItem )
		{
			if( targetItem == null || targetItem.Path.Count == 0 )
				return false;
			
			SelectionPath targetPath = new SelectionPath( targetItem );

			if( SelectionPath.IsEqual( source, targetItem ) )
				return true;

			SelectionInfo sourceInfo = GetSelectionInfo( new SelectionPath( source ) );
			
			if( sourceInfo != null )
			{
				if( sourceInfo.MatchType == MatchType.General )
				{
					return IsGeneralMatch( sourceInfo, targetPath );
				}
				else
				{
					return IsConcreteMatch( sourceInfo, targetPath );
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Checks the last node in this order: a matching entity id wins. A Type node then decides
		/// alone through its query type. A Player node matches the game's player, and an
		/// EffectOwner node matches ownerOfEffect when it is given. Any other node type gives
		/// false.
		/// </summary>
		public static bool IsInitiatorMatch( SelectionInfo sourceInfo, Guid initiatorGuid, PersistEntity ownerOfEffect )
		{
			NodeItem sourceLastItem = sourceInfo.LastNodeItem;
			
			if( sourceLastItem.EntityID == initiatorGuid )
			{
				return true;
			}
			
			SelectionNodeType nodeType = sourceLastItem.Node.NodeType;
			
			if( nodeType == SelectionNodeType.Type )
			{
				return CheckType( sourceLastItem, initiatorGuid );
			}

			if( nodeType == SelectionNodeType.Player )
			{
				if( Repository.Game.SystemObjects.Player.Guid == initiatorGuid )
				{
					return true;
				}
			}
			else if( nodeType == SelectionNodeType.EffectOwner )
			{
				if( ownerOfEffect != null && ownerOfEffect.Guid == initiatorGuid )
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// The node's own query comes first. Without one, the tree's default rule node supplies it,
		/// and having no query at all means no match.
		/// </summary>
		private static bool CheckType( NodeItem lastSourceNodeItem, Guid initiatorGuid )
		{
			Query nodeQuery = lastSourceNodeItem.Node.SelectionQuery;
			
			if( nodeQuery == null )
			{
				SelectionRuleNode defaultSelectionNode = lastSourceNodeItem.Node.SelectionTree.DefaultRuleNode;
				
				if( defaultSelectionNode == null )
					return false;
					
				nodeQuery = defaultSelectionNode.SelectionQuery;
			}
			
			if( nodeQuery == null )
				return false;
			
			if( CheckTypeEquals( nodeQuery.QueryResolveType.Type, initiatorGuid ) )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Applies the same last-node comparison as the selection-item IsMatch, here for a concrete
		/// source against a target path. A target that does not resolve gives false.
		/// </summary>
		private static bool IsConcreteMatch( SelectionInfo sourceInfo, SelectionPath target )
		{
			SelectionInfo targetSelectionInfo = GetSelectionInfo( target );
			
			if( targetSelectionInfo != null )
			{
				NodeItem targetNodeItem = targetSelectionInfo.LastNodeItem;
				NodeItem sorceNodeItem = sourceInfo.LastNodeItem;
				
				if( sorceNodeItem.EntityID == targetNodeItem.EntityID )
				{
					return true;
				}
				
				if( targetNodeItem.Node.NodeType == global::Storage.SelectionNodeType.Type )
				{
					return CheckType( sorceNodeItem, targetNodeItem );
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Like the Guid overload, except the query comes from the target's last node and the
		/// entity tested is the source's last-node entity.
		/// </summary>
		private static bool CheckType( NodeItem lastSourceNodeItem, NodeItem lastTargetNodeItem )
		{
			Query nodeQuery = lastTargetNodeItem.Node.SelectionQuery;
			
			if( nodeQuery == null )
			{
				SelectionRuleNode defaultSelectionNode = lastTargetNodeItem.Node.SelectionTree.DefaultRuleNode;
				
				if( defaultSelectionNode == null )
					return false;
					
				nodeQuery = defaultSelectionNode.SelectionQuery;
			}
				
			if( nodeQuery == null )
				return false;

			if( CheckTypeEquals( nodeQuery.QueryResolveType.Type, lastSourceNodeItem.EntityID ) )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Looks the guid up in Repository. An unknown guid gives false; otherwise the entity must
		/// be an instance of the query type.
		/// </summary>
		private static bool CheckTypeEquals( Type type, Guid entityGuid )
		{
			PersistEntity entity = Repository.GetObject( entityGuid );
			
			if( entity == null )
				return false;
				
			if( type.IsInstanceOfType( entity ) || entity.GetType().IsSubclassOf( type ) )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Passes the source's node ids and guid list to SelectionPath.StartsWith as the prefix, so
		/// a general selection matches target paths that extend it.
		/// </summary>
		private static bool IsGeneralMatch( SelectionInfo sourceInfo, SelectionPath target )
		{
			if( target.StartsWith( sourceInfo.Path.Path.ToArray(), sourceInfo.Path.Guids.ToArray() ) )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Positive path entries are node ids, each looked up under the previous node, and the
		/// first must be the tree root. Entries of zero or below index Guids by their negation and
		/// set the entity of the most recent node. For the path [r, c, -1], root r is found, then
		/// child c, and c gets Guids[1]. A missing node, or a path with no node ids, returns null.
		/// </summary>
		public static SelectionInfo GetSelectionInfo( SelectionPath selectionPath )
		{
			if( selectionPath.Path.Count == 0 )
			{
				return null;
			}
			
			// The tree comes from the node registered for the first path id, so Path[0] must be
			// known to SelectionTreeProvider.
			SelectionInfo info = new SelectionInfo( SelectionTreeProvider.Instance.GetSelectionNode( selectionPath.Path[ 0 ] ).SelectionTree, selectionPath );
			
			SelectionTree tree = info.Tree;
			SelectionNode node = null;
			
			NodeItem lastNodeItem = null;
			
			var maxPath = selectionPath.Path.Count;
			
			for( int i = 0; i < maxPath; i++ )
			{
				if( selectionPath.Path[ i ] > 0 )
				{
					node = FindNode( tree, node, i, selectionPath.Path[ i ] );
					
					if( node == null )
					{
						return null;
					}
					else
					{
						if( lastNodeItem == null )
						{
							lastNodeItem = new NodeItem( info, node );
						}
						else
						{
							lastNodeItem.NextNodeItem = new NodeItem( info, node );
							lastNodeItem = lastNodeItem.NextNodeItem;
						}
					}
				}
				else
				{
					if( lastNodeItem != null )
					{
						// A path value of 0 reads Guids[0]. A guid entry that comes before any
						// node is ignored.
						lastNodeItem.EntityID = selectionPath.Guids[ -selectionPath.Path[ i ] ];
					}
				}
			}
			
			if( lastNodeItem != null )
			{
				info.RootNodeItem = lastNodeItem.GetRoot();
			
				// The chain is Concrete only when the last node has an entity and no child nodes.
				// Otherwise it stays General and is matched by prefix.
				info.MatchType = MatchType.General;
				
				if( lastNodeItem.EntityID != Guid.Empty && lastNodeItem.Node.ChildNodes.Count == 0 )
				{
					info.MatchType = MatchType.Concrete;
				}
			}
			else
			{
				return null;
			}
			
			return info;
		}
		
		/// <summary>
		/// Only position 0 can match the tree root. Later ids are searched among the previous
		/// node's children, so a null previous node finds nothing.
		/// </summary>
		private static SelectionNode FindNode( global::Storage.SelectionTree theTree, SelectionNode node, int i, long node_id )
		{
			if( i == 0 && node_id == theTree.RootNode.Id )
			{
				return theTree.RootNode;
			}
			
			if( node != null )
			{
				foreach( SelectionNode childNode in node.ChildNodes )
				{
					if( childNode.Id == node_id )
					{
						return childNode;
					}
				}
			}
			
			return null;
		}
		
		private static MagnitudeType DetermineMagnitudeType( int magnitude )
		{
			if( magnitude == 0 )
				return MagnitudeType.Zero;
			
			if( magnitude > 0 )
				return MagnitudeType.Positive;
			
			return MagnitudeType.Negative;
		}
	}
}

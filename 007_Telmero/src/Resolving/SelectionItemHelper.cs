/*
 * Turns a stored selection path of integer ids into chains of selection tree nodes. The first id
 * finds the tree through SelectionTreeProvider, and each later positive id is matched among the
 * children of the node found before it. Under one fixed node id, the search spans sibling nodes
 * instead. ParsePath builds a linked NodeItem chain inside a SelectionInfo, and GetPathItems
 * builds a flat list of path items. GetTargetTreeNames hands that list to the effect meta info to
 * get the names of allowed target trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
	[Serializable]
	public static class SelectionItemHelper
	{
		/// <summary>
		/// FindNode treats this node id specially: it searches the children of every sibling that
		/// shares this id, not just the children of the current node.
		/// </summary>
		private const long RandomTenantsContainerNodeId = 460502;

		public static List<String> GetTargetTreeNames(SelectionItem selectionItem, EffectMetaInfo info)
		{
			// When the subject section is off and the target section is on, the path is not
			// consulted at all. The target section's "default" group names are returned, or null
			// if that result is not a List<String>.
			if (!info.SubjectSection.Enable && ((Section)info.TargetSection).Enable)
			{
				if (!((Section) info.TargetSection).Enable)
				{
					return null;
				}
				
				return  info.TargetSection.GetTreeNamesByGroupId("default") as List<String>;
			}
			if (selectionItem == null || selectionItem.Path.Count == 0)
			{
				return null;
			}

			SelectionPath selectionPath = FixSelectionPath(new SelectionPath(selectionItem));

			return info.GetTargetTreeNames(GetPathItems(selectionPath));
		}

		/// <summary>
		/// Only positive entries produce path items. Zero and negative entries, which ParsePath
		/// treats as guid references, are skipped here, so the list can be shorter than the path.
		/// </summary>
		public static IList<SelectionTreeHelper.PathItem> GetPathItems(SelectionPath selectionPath)
		{
			List<SelectionTreeHelper.PathItem> selectionPathItems = new List<SelectionTreeHelper.PathItem>();

			if (selectionPath.Path.Count > 0)
			{
				List<Int32> pathlist = selectionPath.Path;
				SelectionTree theTree = GetTree(pathlist[0]);
				SelectionNode node = null;
				for (int i = 0; i < pathlist.Count; i++)
				{
					if (pathlist[i] > 0)
					{
						node = FindNode(theTree, node, i, pathlist[i]);
						selectionPathItems.Add(new SelectionTreeHelper.PathItem(node, null));
					}
				}
			}

			return selectionPathItems;
		}

		public static SelectionInfo ParsePath(SelectionItem selectionItem)
		{
			return ParsePath(selectionItem, false);
		}

		public static SelectionInfo ParsePath(SelectionItem selectionItem, Boolean expandPath)
		{
			if (selectionItem == null)
			{
				return null;
			}

			return ParsePath(new SelectionPath(selectionItem.Path, selectionItem.Guids), expandPath);
		}

		/// <summary>
		/// Returns null for an empty path, an unfound step, or a path where no node produces a
		/// NodeItem. Otherwise the SelectionInfo carries the tree and the chain's root item.
		/// </summary>
		public static SelectionInfo ParsePath(SelectionPath path, Boolean expandPath)
		{
			if (path.Path.Count == 0)
			{
				return null;
			}
			
			SelectionInfo info = new SelectionInfo(FixSelectionPath(path));
			if (info.Path.Path.Count == 0)
			{
				return null;
			}

			List<Int32> pathlist = info.Path.Path;
			SelectionTree theTree = GetTree(pathlist[0]);
			SelectionNode node = null;
			NodeItem currentNodeItem = null;
			for (int i = 0; i < pathlist.Count; i++)
			{
				if (pathlist[i] > 0)
				{
					node = FindNode(theTree, node, i, pathlist[i]);
					if (node == null)
					{
						return null;
					}

					switch (node.NodeType)
					{
						case SelectionNodeType.TreeContainer:
							break;
						case SelectionNodeType.SubjectEnd:
						case SelectionNodeType.RimbalSkillContainer:
						case SelectionNodeType.Spell:
						case SelectionNodeType.Zaval:
						case SelectionNodeType.Perk:
						case SelectionNodeType.RandomPersonContainer:
						case SelectionNodeType.RandomTenantsContainer:
						case SelectionNodeType.EnrollmentPriceParametrs:
						case SelectionNodeType.GetScholarshipToSpend:
						case SelectionNodeType.StudyFactor:
						case SelectionNodeType.FromQueryParams:
						case SelectionNodeType.SimpleCase:
						case SelectionNodeType.EncounterCharacter:
							break;
						case SelectionNodeType.ComplexCase:
							info.IsPresenceTree = true;
							break;
						default:
							// Node types not listed above join the chain only when they carry a
							// selection query. Without one the loop moves on, but node has already
							// advanced, so the next id is still matched under this node.
							if (node.SelectionQuery == null)
							{
								continue;
							}
							break;

					}
					if (currentNodeItem == null)
					{
						currentNodeItem = new NodeItem(info, node);
					}
					else
					{
						currentNodeItem.NextNodeItem = new NodeItem(info, node);
						currentNodeItem = currentNodeItem.NextNodeItem;
					}
				}
				else
				{
					// A non-positive entry, once negated, is an index into Guids and sets the
					// entity of the latest chain item; for example, entry -2 assigns Guids[2].
					// Before any chain item exists, the entry is ignored.
					if (currentNodeItem != null)
					{
						currentNodeItem.EntityID = info.Path.Guids[-pathlist[i]];
					}
				}
			}
			if (currentNodeItem == null)
			{
				return null;
			}

			info.Tree = theTree;
			info.RootNodeItem = expandPath ? ExpandPathItems(currentNodeItem).GetRoot() : currentNodeItem.GetRoot();

			return info;
		}

		/// <summary>
		/// Extends the chain past the last parsed node by repeatedly taking the first child that is
		/// Default, a RandomTenantsContainer or a SubjectEnd. It stops at a leaf or when no child
		/// qualifies.
		/// </summary>
		private static NodeItem ExpandPathItems(NodeItem nodeItem)
		{
			NodeItem nodeInPath = nodeItem.GetLast();
			SelectionNode node = nodeInPath.Node;
			while (node.ChildNodes.Count != 0)
			{
				bool found = false;
				foreach (SelectionNode childNode in node.ChildNodes)
				{
					if (childNode.Default || 
						childNode.NodeType == SelectionNodeType.RandomTenantsContainer ||
						childNode.NodeType == SelectionNodeType.SubjectEnd)
					{
						found = true;
						node = childNode;
						nodeItem.NextNodeItem = new NodeItem(nodeItem.SelectionInfo, node);
						nodeItem = nodeItem.NextNodeItem;
						break;
					}
				}
				if (!found)
				{
					break;
				}
			}

			return nodeItem.GetRoot();
		}

		private static SelectionNode FindNode(SelectionTree theTree, SelectionNode node, int i, long node_id)
		{
			// At position 0 only the tree root can match, since there is no previous node yet.
			// Every later id must be found under the previous node.
			if (i == 0 && theTree != null && node_id == theTree.RootNode.Id)
			{
				return theTree.RootNode;
			}

			if (node != null)
			{
				if (node.Id == RandomTenantsContainerNodeId)
				{
					foreach(SelectionNode prevNode in node.ParentNode.ChildNodes.Where(p => p.Id == RandomTenantsContainerNodeId))
					{
						SelectionNode childNode = prevNode.ChildNodes.Where(p=> p.Id == node_id).FirstOrDefault();
						if (childNode != null)
						{
							return childNode;
						}
					}
					
				}
				else
				{
					foreach (SelectionNode childNode in node.ChildNodes)
					{
						if (childNode.Id == node_id)
						{
							return childNode;
						}

					}
				}
			}

			return null;
		}

		private static SelectionTree GetTree(String szNodeID)
		{
			Int64 node_id = 0;
			try
			{
				node_id = Int64.Parse(szNodeID);
			}
			catch
			{
				return null;
			}

			return GetTree(node_id);
		}

		private static SelectionTree GetTree(Int64 node_id)
		{
			SelectionNode node = SelectionTreeProvider.Instance.GetSelectionNode(node_id);
			if (node != null)
			{
				return node.SelectionTree;
			}

			return null;
		}


		/// <summary>
		/// Returns the path as given; both parsing entry points pass their path through here before
		/// walking it.
		/// </summary>
		private static SelectionPath FixSelectionPath(SelectionPath selectionPath)
		{
			return selectionPath;
		}
	}
}

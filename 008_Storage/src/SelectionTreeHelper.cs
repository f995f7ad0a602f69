using System;
using System.Collections.Generic;

using ContentModel;

namespace Storage
{
	/// <summary>
	/// Lookups on selection paths: the tree a path starts in and the last entity it names.
	/// </summary>
	[SerializableAttribute]
	public static class SelectionTreeHelper
	{
		/// <summary>
		/// One step of a parsed path: the node and the entity chosen at it, if any.
		/// </summary>
		[SerializableAttribute]
		public class PathItem
		{
			private SelectionNode	_node;
			private PersistEntity	_entity;

			public PathItem(SelectionNode node, PersistEntity entity)
			{
				_node = node;
				_entity = entity;
			}

			public virtual SelectionNode Node
			{
				get { return _node; }
			}

			public virtual PersistEntity Entity
			{
				get { return _entity; }
			}
		}

		/// <summary>
		/// Key of the tree whose node has the path's first id. A null or empty path, or a first id
		/// that is no known node, gives an empty string.
		/// </summary>
		public static string GetTreeName(IList<int> path)
		{
			if (path == null || path.Count == 0)
			{
				return String.Empty;
			}

			SelectionNode node = SelectionTreeProvider.Instance.GetSelectionNode(path[0]);
			if (node == null || node.SelectionTree == null)
			{
				return String.Empty;
			}
			return node.SelectionTree.Key;
		}

		/// <summary>
		/// The GUID referred to by the last zero or negative path entry (entry -n means Guids[n]);
		/// Guid.Empty when the path has no such entry.
		/// </summary>
		public static Guid GetLastEntityGuidByPath(SelectionItem item)
		{
			for (int i = item.Path.Count - 1; i >= 0; i--)
			{
				if (item.Path[i] <= 0)
				{
					return item.Guids[-item.Path[i]];
				}
			}
			return Guid.Empty;
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// Loads every selection tree once from the XML resource embedded in this assembly and finds
	/// nodes by id across all of them.
	/// </summary>
	[SerializableAttribute]
	public class SelectionTreeProvider
	{
		/// <summary>
		/// LogicalName the tree data must be embedded under in the GameLogic assembly.
		/// </summary>
		public const string ResourceName = "Storage.SelectionTree.xml";

		private static readonly object			_sync = new object();
		private static SelectionTreeProvider	_instance;

		private Dictionary<string, SelectionTree>	_trees = new Dictionary<string, SelectionTree>();
		private Dictionary<long, SelectionNode>		_nodes = new Dictionary<long, SelectionNode>();

		/// <summary>
		/// The first read loads the trees; reads from other threads wait for it. When loading
		/// fails the exception reaches the caller and the next read tries again.
		/// </summary>
		public static SelectionTreeProvider Instance
		{
			get
			{
				lock (_sync)
				{
					if (_instance == null)
					{
						_instance = new SelectionTreeProvider();
					}
					return _instance;
				}
			}
		}

		private SelectionTreeProvider()
		{
			using (Stream stream = typeof(SelectionTreeProvider).Assembly.GetManifestResourceStream(ResourceName))
			{
				if (stream == null)
				{
					throw new InvalidOperationException(String.Format("The selection tree resource '{0}' is not embedded in {1}.", ResourceName, typeof(SelectionTreeProvider).Assembly.GetName().Name));
				}

				XmlDocument document = new XmlDocument();
				document.Load(stream);
				Load(document.DocumentElement);
			}
		}

		/// <summary>
		/// The node with this id, or null. Where an id occurs more than once, the first node read
		/// is returned; nodes copied under TreeRef nodes are never returned here.
		/// </summary>
		public SelectionNode GetSelectionNode(long id)
		{
			SelectionNode node;
			if (_nodes.TryGetValue(id, out node))
			{
				return node;
			}
			return null;
		}

		/// <summary>
		/// Reads each &lt;tree&gt; child of the root element (a key used twice throws), indexes its
		/// nodes and then gives every TreeRef node copies of the referenced root's children, so a
		/// path goes on from the TreeRef id straight to the referenced tree's first level.
		/// </summary>
		private void Load(XmlElement rootElement)
		{
			foreach (XmlElement treeElement in rootElement.SelectNodes("tree"))
			{
				SelectionTree tree = new SelectionTree(treeElement);
				if (_trees.ContainsKey(tree.Key))
				{
					throw new FormatException(String.Format("Selection tree '{0}' is defined twice.", tree.Key));
				}
				_trees.Add(tree.Key, tree);
				IndexNodes(tree.RootNode);
			}

			Dictionary<string, bool> expanded = new Dictionary<string, bool>();
			foreach (SelectionTree tree in _trees.Values)
			{
				ExpandReferences(tree, expanded);
			}
		}

		private void IndexNodes(SelectionNode node)
		{
			if (!_nodes.ContainsKey(node.Id))
			{
				_nodes.Add(node.Id, node);
			}

			foreach (SelectionNode childNode in node.ChildNodes)
			{
				IndexNodes(childNode);
			}
		}

		/// <summary>
		/// A referenced tree is expanded before it is copied, so references nest. The value in
		/// the expanded map is false while a tree is in progress: meeting it again means the trees
		/// refer to each other in a loop, which throws.
		/// </summary>
		private void ExpandReferences(SelectionTree tree, Dictionary<string, bool> expanded)
		{
			bool done;
			if (expanded.TryGetValue(tree.Key, out done))
			{
				if (!done)
				{
					throw new FormatException(String.Format("Selection tree '{0}' refers to itself through TreeRef nodes.", tree.Key));
				}
				return;
			}
			expanded[tree.Key] = false;

			List<SelectionNode> referenceNodes = new List<SelectionNode>();
			CollectReferenceNodes(tree.RootNode, referenceNodes);

			foreach (SelectionNode referenceNode in referenceNodes)
			{
				SelectionTree referencedTree;
				if (!_trees.TryGetValue(referenceNode.TreeReference, out referencedTree))
				{
					throw new FormatException(String.Format("TreeRef node {0} in tree '{1}' names the unknown tree '{2}'.", referenceNode.Id, tree.Key, referenceNode.TreeReference));
				}

				ExpandReferences(referencedTree, expanded);
				foreach (SelectionNode childNode in referencedTree.RootNode.ChildNodes)
				{
					referenceNode.ChildNodes.Add(childNode.Clone(referenceNode));
				}
			}

			expanded[tree.Key] = true;
		}

		private static void CollectReferenceNodes(SelectionNode node, List<SelectionNode> referenceNodes)
		{
			if (node.NodeType == SelectionNodeType.TreeRef)
			{
				referenceNodes.Add(node);
			}

			foreach (SelectionNode childNode in node.ChildNodes)
			{
				CollectReferenceNodes(childNode, referenceNodes);
			}
		}
	}
}

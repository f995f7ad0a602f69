using System;
using System.Collections.Generic;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// A node of a selection tree, read from a &lt;node&gt; element: its id, kind, text, child
	/// nodes and the query that lists the entities it offers.
	/// </summary>
	[SerializableAttribute]
	public class SelectionNode
	{
		private long					_id;
		private SelectionNodeType		_nodeType;
		private string					_text = String.Empty;
		private bool					_default;
		private string					_treeReference = String.Empty;
		private Query					_selectionQuery;
		private SelectionNode			_parentNode;
		private SelectionTree			_selectionTree;
		private IList<SelectionNode>	_childNodes;

		/// <summary>
		/// An empty node, filled later by CopyFields when a node is cloned.
		/// </summary>
		public SelectionNode()
		{
		}

		public SelectionNode(SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree)
		{
			_nodeType = nodeType;
			_parentNode = parentNode;
			_selectionTree = selectionTree;
		}

		public SelectionNode(SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree, XmlElement element)
			: this(nodeType, parentNode, selectionTree)
		{
			Initialize(element);
		}

		public virtual long Id
		{
			get { return _id; }
		}

		public virtual SelectionNodeType NodeType
		{
			get { return _nodeType; }
		}

		/// <summary>
		/// The text shown for the node; terminal nodes are told apart by it too.
		/// </summary>
		public virtual string Text
		{
			get { return _text; }
		}

		/// <summary>
		/// A default child is the one an expanded path descends into.
		/// </summary>
		public virtual bool Default
		{
			get { return _default; }
		}

		/// <summary>
		/// Key of the tree a TreeRef node stands for; empty on other nodes.
		/// </summary>
		public virtual string TreeReference
		{
			get { return _treeReference; }
		}

		/// <summary>
		/// Null when the node has no &lt;query&gt; element.
		/// </summary>
		public virtual Query SelectionQuery
		{
			get { return _selectionQuery; }
		}

		/// <summary>
		/// Null for the root node of a tree.
		/// </summary>
		public virtual SelectionNode ParentNode
		{
			get { return _parentNode; }
		}

		/// <summary>
		/// The tree the node was read in. Nodes copied under a TreeRef node keep the referenced
		/// tree.
		/// </summary>
		public virtual SelectionTree SelectionTree
		{
			get { return _selectionTree; }
		}

		public virtual IList<SelectionNode> ChildNodes
		{
			get
			{
				if (_childNodes == null)
				{
					_childNodes = new List<SelectionNode>();
				}
				return _childNodes;
			}
		}

		/// <summary>
		/// A deep copy of this node and its children placed under the given parent. The copy is
		/// made with the node class's parameterless constructor and filled by CopyFields.
		/// </summary>
		public virtual SelectionNode Clone(SelectionNode parentNode)
		{
			SelectionNode newNode = (SelectionNode)Activator.CreateInstance(GetType(), true);
			CopyFields(newNode);
			newNode._parentNode = parentNode;

			foreach (SelectionNode childNode in ChildNodes)
			{
				newNode.ChildNodes.Add(childNode.Clone(newNode));
			}

			return newNode;
		}

		protected void Initialize(XmlElement element)
		{
			ParseElement(element);
		}

		/// <summary>
		/// Reads "id" (required, an integer), "text", "default" ("true" or "1"; anything other
		/// than "true", "false", "1" or "0" throws), "tree" and the &lt;query&gt; child element.
		/// Child nodes are read by the tree, not here.
		/// </summary>
		protected virtual void ParseElement(XmlElement element)
		{
			_id = XmlConvert.ToInt64(element.GetAttribute("id"));
			_text = element.GetAttribute("text");

			if (element.HasAttribute("default"))
			{
				_default = XmlConvert.ToBoolean(element.GetAttribute("default"));
			}

			_treeReference = element.GetAttribute("tree");

			XmlElement queryElement = element["query"];
			if (queryElement != null)
			{
				_selectionQuery = new Query(queryElement);
			}
		}

		/// <summary>
		/// Copies everything but the parent and the children. The query is shared, not copied.
		/// </summary>
		protected virtual void CopyFields(SelectionNode newNode)
		{
			newNode._id = _id;
			newNode._nodeType = _nodeType;
			newNode._text = _text;
			newNode._default = _default;
			newNode._treeReference = _treeReference;
			newNode._selectionQuery = _selectionQuery;
			newNode._selectionTree = _selectionTree;
		}
	}
}

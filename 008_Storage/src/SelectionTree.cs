using System;
using System.Collections.Generic;
using System.Xml;

using ContentModel;

namespace Storage
{
	/// <summary>
	/// One selection tree read from a &lt;tree&gt; element: its key, the entity type it selects,
	/// the types a result may have, an optional default rule and its root node.
	/// </summary>
	[SerializableAttribute]
	public class SelectionTree
	{
		private static readonly char[] TypeSeparators = new char[] { ' ', ',', ';' };

		private string				_key;
		private string				_entity;
		private List<Type>			_validTypes;
		private SelectionRuleNode	_defaultRuleNode;
		private SelectionNode		_rootNode;
		private bool				_isSingleTree = true;

		/// <summary>
		/// Reads "key" (required), "entity" (a content type name), "single" (default true),
		/// "valid-types" (type names separated by spaces, commas or semicolons), an optional
		/// &lt;default-rule&gt; element and exactly one &lt;node&gt; element, the root, with its
		/// nested &lt;node&gt; elements.
		/// </summary>
		public SelectionTree(XmlElement element)
		{
			_key = element.GetAttribute("key");
			if (_key.Length == 0)
			{
				throw new FormatException("A selection tree has no key.");
			}

			_entity = element.GetAttribute("entity");

			if (element.HasAttribute("single"))
			{
				_isSingleTree = XmlConvert.ToBoolean(element.GetAttribute("single"));
			}

			_validTypes = new List<Type>();
			foreach (string typeName in element.GetAttribute("valid-types").Split(TypeSeparators, StringSplitOptions.RemoveEmptyEntries))
			{
				_validTypes.Add(GetRequiredEntityType(typeName));
			}
			// Without a list, a result of the tree's own entity type is the one accepted.
			if (_validTypes.Count == 0 && GetEntityType() != null)
			{
				_validTypes.Add(GetEntityType());
			}

			XmlElement ruleElement = element["default-rule"];
			if (ruleElement != null)
			{
				_defaultRuleNode = new SelectionRuleNode(null, this, ruleElement);
			}

			XmlNodeList rootElements = element.SelectNodes("node");
			if (rootElements.Count != 1)
			{
				throw new FormatException(String.Format("Selection tree '{0}' must have one root node, not {1}.", _key, rootElements.Count));
			}
			_rootNode = CreateNode((XmlElement)rootElements[0], null);
		}

		/// <summary>
		/// The tree's name, such as "Character", "Relationship", "Numeric" or "Existence".
		/// </summary>
		public virtual string Key
		{
			get { return _key; }
		}

		public virtual SelectionNode RootNode
		{
			get { return _rootNode; }
		}

		/// <summary>
		/// Null when the tree has no &lt;default-rule&gt; element.
		/// </summary>
		public virtual SelectionRuleNode DefaultRuleNode
		{
			get { return _defaultRuleNode; }
		}

		/// <summary>
		/// Types a resolved entity may have.
		/// </summary>
		public virtual List<Type> ValidTypes
		{
			get { return _validTypes; }
		}

		/// <summary>
		/// The type named by the tree's "entity" attribute, or null when it has none.
		/// </summary>
		public virtual Type GetEntityType()
		{
			return GetEntityType(_entity);
		}

		/// <summary>
		/// Resolves a content type name through TypeResolver, so "Character" and
		/// "ContentModel.Character" give the same type. A null or empty name gives null.
		/// </summary>
		public static Type GetEntityType(string entity)
		{
			if (String.IsNullOrEmpty(entity))
			{
				return null;
			}
			return TypeResolver.GetType(entity);
		}

		/// <summary>
		/// Like GetEntityType, but a name that resolves to no type throws FormatException, so a
		/// misspelt name in the tree data fails at load time.
		/// </summary>
		internal static Type GetRequiredEntityType(string entity)
		{
			Type type = GetEntityType(entity);
			if (type == null)
			{
				throw new FormatException(String.Format("Selection tree data names an unknown type '{0}'.", entity));
			}
			return type;
		}

		/// <summary>
		/// False for a tree that selects two entities, one per link layer, which is shown in two
		/// rows; set by single="false" on the tree element.
		/// </summary>
		public virtual bool IsSingleTree()
		{
			return _isSingleTree;
		}

		/// <summary>
		/// Builds the node class the "type" attribute calls for (an exact SelectionNodeType
		/// name; anything else throws ArgumentException), then its child &lt;node&gt; elements in
		/// document order.
		/// </summary>
		private SelectionNode CreateNode(XmlElement element, SelectionNode parentNode)
		{
			SelectionNodeType nodeType = (SelectionNodeType)Enum.Parse(typeof(SelectionNodeType), element.GetAttribute("type"));

			SelectionNode node;
			switch (nodeType)
			{
				case SelectionNodeType.List:
					node = new SelectionListNode(nodeType, parentNode, this, element);
					break;
				case SelectionNodeType.SelectionRule:
					node = new SelectionRuleNode(parentNode, this, element);
					break;
				case SelectionNodeType.TerminalNodeLink:
				case SelectionNodeType.TerminalNodeLinkRand:
					node = new SelectionTerminalLinkNode(nodeType, parentNode, this, element);
					break;
				case SelectionNodeType.TerminalNodePred:
				case SelectionNodeType.TerminalNodeRand:
					node = new SelectionTerminalNode(nodeType, parentNode, this, element);
					break;
				default:
					node = new SelectionNode(nodeType, parentNode, this, element);
					break;
			}

			foreach (XmlElement childElement in element.SelectNodes("node"))
			{
				node.ChildNodes.Add(CreateNode(childElement, node));
			}

			return node;
		}
	}
}

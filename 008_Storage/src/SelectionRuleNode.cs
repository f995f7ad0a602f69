using System;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// A rule node: its query gives the entity that stands in when a resolved entity is not of a
	/// type the tree accepts.
	/// </summary>
	[SerializableAttribute]
	public class SelectionRuleNode : SelectionNode
	{
		public SelectionRuleNode()
		{
		}

		public SelectionRuleNode(SelectionNode parentNode, SelectionTree selectionTree, XmlElement element)
			: base(SelectionNodeType.SelectionRule, parentNode, selectionTree, element)
		{
		}
	}
}

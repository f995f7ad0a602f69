using System;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// A terminal node that also links to an entity: resolving goes on through it, and the
	/// selection fails when no entity comes out.
	/// </summary>
	[SerializableAttribute]
	public class SelectionTerminalLinkNode : SelectionTerminalNode
	{
		public SelectionTerminalLinkNode()
		{
		}

		public SelectionTerminalLinkNode(SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree, XmlElement element)
			: base(nodeType, parentNode, selectionTree, element)
		{
		}
	}
}

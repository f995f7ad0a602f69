using System;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// A terminal node that names a value only (TerminalNodePred, TerminalNodeRand): resolving may
	/// end on it without an entity, the node itself being the result.
	/// </summary>
	[SerializableAttribute]
	public class SelectionTerminalNode : SelectionNode, ISelectionTerminalNode
	{
		private string _terminalType = String.Empty;

		public SelectionTerminalNode()
		{
		}

		public SelectionTerminalNode(SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree, XmlElement element)
			: base(nodeType, parentNode, selectionTree, element)
		{
		}

		public virtual string TerminalType
		{
			get { return _terminalType; }
		}

		/// <summary>
		/// Walks up the parents; for example a duel phase node under a duel day node gives the
		/// day node.
		/// </summary>
		public virtual ISelectionTerminalNode PreviousTerminalNode
		{
			get
			{
				for (SelectionNode node = ParentNode; node != null; node = node.ParentNode)
				{
					ISelectionTerminalNode terminalNode = node as ISelectionTerminalNode;
					if (terminalNode != null)
					{
						return terminalNode;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The terminal type comes from "terminal-type"; without it the node's text is used.
		/// </summary>
		protected override void ParseElement(XmlElement element)
		{
			base.ParseElement(element);

			_terminalType = element.HasAttribute("terminal-type") ? element.GetAttribute("terminal-type") : Text;
		}

		protected override void CopyFields(SelectionNode newNode)
		{
			base.CopyFields(newNode);

			((SelectionTerminalNode)newNode)._terminalType = _terminalType;
		}
	}
}

namespace Storage
{
	/// <summary>
	/// A node that ends a selection with a named value (an attribute, a statistic, a duel term)
	/// rather than, or besides, an entity.
	/// </summary>
	public interface ISelectionTerminalNode
	{
		/// <summary>
		/// The name the game logic switches on, such as "Money", "Fitness" or "DuelImmediate".
		/// </summary>
		string TerminalType { get; }

		string Text { get; }

		/// <summary>
		/// The nearest terminal node above this one in the tree, or null.
		/// </summary>
		ISelectionTerminalNode PreviousTerminalNode { get; }

		SelectionTree SelectionTree { get; }
	}
}

namespace Common.Collections
{
    /// <summary>
    /// Colour of a red-black tree node.
    /// </summary>
    public enum RedBlackNodeColor
    {
        Red,
        Black
    }
}

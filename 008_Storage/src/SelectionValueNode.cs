namespace Storage
{
    /// <summary>
    /// Узел хранит значение, с которым будет быть связана операция корневого узла относящегося к нему подпоследовательность операций.
    /// </summary>
    public class SelectionValueNode : SelectionNode
    {
        public SelectionValueNode() { }

        /// <summary>
        /// Passes type, parent and tree to the base unchanged; the node adds no fields.
        /// </summary>
        public SelectionValueNode(SelectionNodeType nodeType, SelectionNode parentNode, SelectionTree selectionTree) 
            : base(nodeType, parentNode, selectionTree) { }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.Resolving;
using Telmero.Storage;
using ContentModel;
using Telmero.DateAndTime;

namespace Telmero
{
    /// <summary>
    /// Содержит различные методы расширения справочной информации о дереве выбора
    /// </summary>
    public static class SelectionInfoExtension
    {
        /// <summary>
        /// Преобразует справочную информацию о дереве выбора в список
        /// </summary>
        /// <param name="selectionInfo"></param>
        /// <returns></returns>
        public static IEnumerable<NodeItem> ToList(this SelectionInfo selectionInfo)
        {
            var list = new List<NodeItem>();
            // Walks the NextNodeItem chain from the root, so the list keeps chain order and ends
            // at the first null link.
            for (NodeItem nodeItem = selectionInfo.RootNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
            {
                list.Add(nodeItem);
            }
            return list;
        }

        /// <summary>
        /// Преобразует справочную информацию о дереве выбора в список
        /// </summary>
        /// <param name="selectionInfo"></param>
        /// <returns></returns>
        public static IEnumerable<NodeItem> ToListLinkNodes(this SelectionInfo selectionInfo)
        {
            return ToList(selectionInfo).Where(nodeItem => nodeItem.Node.NodeType == global::Storage.SelectionNodeType.LinkNode);
        }

        public static bool IsChoiceNode(this NodeItem nodeItem)
        {
            // Scans forward from the node after this one: an option node reached before any link
            // or decision-tree node makes this a choice node; other node kinds are skipped.
            for (NodeItem nextNode = nodeItem.NextNodeItem; nextNode != null; nextNode = nextNode.NextNodeItem)
            {
                if (nextNode.Node.NodeType == global::Storage.SelectionNodeType.LinkNode || nextNode.Node.NodeType == global::Storage.SelectionNodeType.DecisionTreeNode)
                {
                    return false;
                }
                if (nextNode.Node.NodeType == global::Storage.SelectionNodeType.OptionNode)
                {
                    return true;
                }
            }
            // False also when the chain ends with no option node.
            return false;
        }

        /// <summary>
        /// Проверяет, является ли справочная информация о дереве выбора информацией о дуэльном дереве
        /// </summary>
        /// <param name="selectionInfo"></param>
        /// <returns></returns>
        public static bool IsDualTree(this SelectionInfo selectionInfo)
        {
            // Tree keys treated as duel trees; a match must be exact and case-sensitive.
            string[] dualKeys = new [] { "Relationship", "Initiate-Duel-Target", "Combat-Monster-Target" };
            return dualKeys.Contains(selectionInfo.Tree.Key);
        }
    }
}

/*
 * Holds what is known about one character selection: the selection path, the tree it belongs to,
 * and a singly linked chain of node items that starts at RootNodeItem and continues through
 * NextNodeItem. The constructors store only the path and the tree. The root item, match type and
 * the two tree flags are set afterwards through properties. LastNodeItem and DefaultRuleNode are
 * computed from the chain on first read and cached, so RootNodeItem must be set before either of
 * them is read.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
	/// <summary>
	/// Инф. о селекции персонажа, текущего типа
	/// </summary>
	[Serializable]
	public class SelectionInfo
	{
        #region private fields

		private bool _isPresenceTree = false;
        private bool _isStoryActorTree = false;
        /// <summary>
        /// Set by DetermineDefRule after its first lookup. It guards only the default-rule cache,
        /// so a null result is cached as well and is not searched for again.
        /// </summary>
        private bool _isInitialized = false;
		private SelectionTree _tree;
		private SelectionRuleNode _defaultRuleNode;
        private NodeItem _rootNodeItem;
        private NodeItem _lastNodeItem;
        private MatchType _matchType;
        private SelectionPath _path;

        #endregion

        #region constructor

        /// <summary>
		/// Инициализирует новый экземпляр класса <see cref = "SelectionInfo" />.
		/// </summary>
		/// <param name = "path">Путь селекции</param>
		public SelectionInfo(SelectionPath path)
			: this(null,path)
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref = "SelectionInfo" />.
		/// </summary>
		/// <param name = "tree">Дерево.</param>
		/// <param name = "path">Путь.</param>
		public SelectionInfo(SelectionTree tree, SelectionPath path)
		{
            _path = path;
			_tree = tree;
		}
        #endregion

        #region public properties

        /// <summary>
		/// Path
		/// </summary>
		public SelectionPath Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

        /// <summary>
        /// Тип соответствия
        /// </summary>
        public MatchType MatchType
        {
            get { return _matchType; }
            set { _matchType = value; }
        }

        /// <summary>
        /// Дерево выборки рассказа
        /// </summary>
        public bool IsStoryActorTree
        {
            get { return _isStoryActorTree; }
            set { _isStoryActorTree = value; }
        }

        /// <summary>
        /// Дерево присутствующих на уроке
        /// </summary>
        public bool IsPresenceTree
		{
            get { return _isPresenceTree; }
            set { _isPresenceTree = value; }
		}

		/// <summary>
		/// Дерево.
		/// </summary>
		public SelectionTree Tree
		{
			get
			{
				return _tree;
			}
			set
			{
				_tree = value;
			}
		}

        /// <summary>
        /// Корневой объект селекции
        /// </summary>
        public NodeItem RootNodeItem
        {
            get
            {
                return _rootNodeItem;
            }
            set
            {
                _rootNodeItem = value;
            }
        }

        /// <summary>
        /// Последний объект селекции
        /// </summary>
        public NodeItem LastNodeItem
        {
            get
            {
                // The tail is cached on first read. Setting RootNodeItem later does not clear it,
                // so the earlier tail keeps being returned.
                if (_lastNodeItem == null)
                {
                    _lastNodeItem = _rootNodeItem;
                    // For a chain A → B → C the loop moves from A to B to C and stops because C
                    // has no next item, so C is returned. A root with no next item is its own
                    // tail.
                    while (_lastNodeItem.NextNodeItem != null)
                    {
                        _lastNodeItem = _lastNodeItem.NextNodeItem;
                    }
                }
                return _lastNodeItem;
            }
		}

        /// <summary>
        /// Типы объектов
        /// </summary>
		public List<Type> ValidTypes
		{
			get
			{
				// This reads from the tree, so Tree must be set first. The one-argument
				// constructor leaves the tree null.
				return _tree.ValidTypes;
			}
		}

        /// <summary>
        /// Правило по умолчанию
        /// </summary>
		public SelectionRuleNode DefaultRuleNode
		{
			get
			{
				// The cache is keyed on the flag, not on whether _defaultRuleNode is null.
				if (_isInitialized == false)
				{
					_defaultRuleNode = this.DetermineDefRule();
				}
				return _defaultRuleNode;
			}
		}

        /// <summary>
		/// Надо делать пререквизиты по особому
		/// </summary>
		public bool IsSpecialPrerequisites
		{
			get
			{
                // Only selections in the Numeric or Existence trees can be special. For those, the
                // chain is scanned for a node whose id is one of three fixed ids, and the first
                // match returns true.
                if (_tree.Key == "Numeric" || _tree.Key == "Existence")
				{
                    for (NodeItem nodeItem = _rootNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
					{
                        long nodeId = nodeItem.Node.Id;
                        if (nodeId != 450022L && nodeId != 450023L && nodeId != 460900L)
                        {
                            continue;
                        }
						return true;
					}
					return false;
				}
                return false;
			}
		}
        #endregion

        #region private methods


        /// <summary>
		/// Определяем правило по умолчанию
		/// </summary>
		/// <returns>определяем правило по умолчанию</returns>
		private SelectionRuleNode DetermineDefRule()
		{
            // The default rule of the root node's own tree takes priority. The chain is searched
            // only when that tree has no default rule.
            SelectionRuleNode defRuleNode = _rootNodeItem.Node.SelectionTree.DefaultRuleNode;

            if (defRuleNode == null)
            {
                // Only the first SelectionClause item in the chain is examined. Its first
                // SelectionRule child becomes the default. The outer break ends the search even
                // when that clause has no rule child, which leaves the result null.
                for (NodeItem nodeItem = _rootNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
                {
                    if (nodeItem.Node.NodeType == SelectionNodeType.SelectionClause)
                    {
                        foreach (SelectionNode node in nodeItem.Node.ChildNodes)
                        {
                            if (node.NodeType == SelectionNodeType.SelectionRule)
                            {
                                defRuleNode = (SelectionRuleNode)node;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

			_isInitialized = true;

			return defRuleNode;
		}

        /// <summary>
		/// Выбор себя
		/// </summary>
		/// <returns></returns>
		public bool SelectSelf()
		{
            // Walks the whole chain from the root and reports whether any item is a SelfSelection
            // node. With no root item, the method returns false.
            for (NodeItem nodeItem = this.RootNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
            {
                if (nodeItem.Node.NodeType == SelectionNodeType.SelfSelection)
                {
                    return true;
                }
            }
			return false;
        }
        #endregion
	}
}

/*
 * Stores one resolved selection: the chosen entity, the chain of owner entities it came through, a
 * tree key, a feedback type and the terminal node of the selection tree. The node is kept as a
 * slash-separated path of node ids, and that path is what gets saved. TerminalNode turns the path
 * back into a node on first use and caches it. Remove clears the entity and reports failure when
 * the entity is among the vendetta winners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telmero.Storage;
using ContentModel;
using Storage;
using Telmero.GameSystems;

namespace Telmero.Resolving
{
    [Serializable]
    public class SelectionItemResolveInfo : PersistEntity
    {
        public static SelectionItemResolveInfo Create(PersistEntity entity, ISelectionTerminalNode terminalNode, List<PersistEntity> chains, string treeKey)
        {
            // The object is created through RootDB before its fields are set. Only the node path
            // is stored here, so TerminalNode resolves the node lazily later.
            var result = Repository.Game.RootDB.CreateAndSaveObject<SelectionItemResolveInfo>();
            result._entity = entity;
            if (terminalNode != null)
            {
                result._terminalNodePath = RestoreSelectionPath(terminalNode);
            }
            result._feedbackType = string.Empty;
            result._ownerEntityList = chains;
            result.TreeKey = treeKey;
            return result;
        }

        public static SelectionItemResolveInfo CreateSingle(SelectionItemResolveInfo info)
        {
            var result = Repository.Game.RootDB.CreateAndSaveObject<SelectionItemResolveInfo>();
            // Copies the fields into a new object. OwnerEntityList refers to the same list as the
            // source, not a copy, and reading info.TerminalNode may resolve and cache the source's
            // node.
            result.Entity = info.Entity;
            if (info.TerminalNode != null)
            {
                result._terminalNodePath = RestoreSelectionPath(info.TerminalNode);
            }
            result.FeedbackType = string.Empty;
            result.OwnerEntityList = info.OwnerEntityList;
            result.TreeKey = info.TreeKey;
            return result;
        }

        public string TreeKey { get; set; }

        /// <summary>
        /// Returns a new list on each call, holding only Entity, which may be null.
        /// </summary>
        public virtual List<PersistEntity> GetEntities()
        {
            var result = new List<PersistEntity>
            {
                Entity
            };
            return result;
        }

        private ISelectionTerminalNode GetTerminalNode(string terminalNodePath)
        {
            ISelectionTerminalNode result = null;
            // An empty path means no node. Otherwise the node of the last path item is taken, and
            // the result is null when that node isn't a terminal node.
            if (terminalNodePath != string.Empty)
            {
                var path = SelectionItemHelper.GetPathItems(new SelectionPath(terminalNodePath));
                if (path.Count > 0)
                {
                    result = path[path.Count - 1].Node as ISelectionTerminalNode;
                }
            }
            return result;
        }

        protected static string RestoreSelectionPath(ISelectionTerminalNode terminalNode)
        {
            // Climbs through ParentNode to the root, inserting each id at the front so the path
            // reads root first; e.g. root 1, child 7 and terminal 42 give "1/7/42". A node that
            // isn't a SelectionNode yields an empty string.
            var ids = new List<long>();
            SelectionNode node = terminalNode as SelectionNode;
            while (node != null)
            {
                ids.Insert(0, node.Id);
                node = node.ParentNode;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < ids.Count; i++)
            {
                sb.AppendFormat("{0}/", ids[i]);
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            var path = sb.ToString();
            return path;
        }

        /// <summary>
        /// Slash-separated node ids from the root to the terminal node; empty when there is no
        /// node.
        /// </summary>
        protected string _terminalNodePath = string.Empty;

        public string FeedbackType
        {
            get
            {
                return _feedbackType;
            }
            set
            {
                _feedbackType = value;
            }
        }

        public ISelectionTerminalNode TerminalNode
        {
            get
            {
                // A lookup that finds nothing leaves the cache null, so it is tried again on the
                // next read.
                if (_terminalNode == null && _terminalNodePath != string.Empty)
                {
                    _terminalNode = GetTerminalNode(_terminalNodePath);
                }
                return _terminalNode;
            }
            set
            {
                // Keeps the cached node and its path in step; null clears both.
                _terminalNode = value;
                _terminalNodePath = string.Empty;
                if (value != null)
                {
                    _terminalNodePath = RestoreSelectionPath(value);
                }
            }
        }

        private ISelectionTerminalNode _terminalNode;

        public PersistEntity Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
            }
        }

        private PersistEntity _entity;

        public List<PersistEntity> OwnerEntityList
        {
            get
            {
                return _ownerEntityList;
            }
            set
            {
                _ownerEntityList = value;
            }
        }

        private List<PersistEntity> _ownerEntityList = new List<PersistEntity>();

        private string _feedbackType = string.Empty;

        /// <summary>
        /// Field order here must match LoadFromStream. The cached node isn't saved and is rebuilt
        /// from the path.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_entity, stream);
            PersistEntitySerializer.WritePersistEntityList(_ownerEntityList, stream);
            PersistEntitySerializer.WriteString(_terminalNodePath, stream);
            PersistEntitySerializer.WriteString(_feedbackType, stream);
            PersistEntitySerializer.WriteString(TreeKey, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _entity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _ownerEntityList = PersistEntitySerializer.ReadPersistEntityList<PersistEntity>(stream);
            _terminalNodePath = PersistEntitySerializer.ReadString(stream);
            _feedbackType = PersistEntitySerializer.ReadString(stream);
            TreeKey = PersistEntitySerializer.ReadString(stream);
        }

        /// <summary>
        /// vendettaWinners must be non-null. When the entity is a Character found in that list, the
        /// entity is cleared and Failure is returned; otherwise the given status passes through
        /// unchanged.
        /// </summary>
        public virtual ResolveStatus Remove(List<Character> vendettaWinners, ResolveStatus status)
        {
            var character = _entity as Character;
            if (character != null && vendettaWinners.Where(p => p == character).Count() > 0)
            {
                _entity = null;
                return ResolveStatus.Failure;
            }
            return status;
        }
    }
}

/*
 * Extends a resolved selection to a pair of entities, each with its own owner chain. The pair
 * shares the tree key, feedback type and terminal node path of the base class. Both entities are
 * saved after the base fields, and both are cleared together when either one is among the vendetta
 * winners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
    [Serializable]
    public class SelectionRelationItemResolveInfo : SelectionItemResolveInfo
    {
        public static SelectionRelationItemResolveInfo Create(PersistEntity entity, List<PersistEntity> entityChains, PersistEntity secondEntity, List<PersistEntity> secondEntityChains, ISelectionTerminalNode terminalNode, string treeKey)
        {
            // Created through RootDB before its fields are set. Only the node path is stored, and
            // TerminalNode resolves the node lazily.
            var result = Repository.Game.RootDB.CreateAndSaveObject<SelectionRelationItemResolveInfo>();
            result.Entity = entity;
            result.SecondEntity = secondEntity;
            if (terminalNode != null)
            {
                result._terminalNodePath = RestoreSelectionPath(terminalNode);
            }
            result.FeedbackType = string.Empty;
            result.OwnerEntityList = entityChains;
            result.SecondOwnerEntityList = secondEntityChains;
            result.TreeKey = treeKey;
            return result;
        }

        /// <summary>
        /// Copies both entities and both chains; the chain lists are shared with the source, not
        /// copied.
        /// </summary>
        public static SelectionRelationItemResolveInfo CreateDual(SelectionRelationItemResolveInfo info)
        {
            var result = Repository.Game.RootDB.CreateAndSaveObject<SelectionRelationItemResolveInfo>();
            result.Entity = info.Entity;
            result.SecondEntity = info.SecondEntity;
            if (info.TerminalNode != null)
            {
                result._terminalNodePath = RestoreSelectionPath(info.TerminalNode);
            }
            result.FeedbackType = string.Empty;
            result.OwnerEntityList = info.OwnerEntityList;
            result.SecondOwnerEntityList = info.SecondOwnerEntityList;
            result.TreeKey = info.TreeKey;
            return result;
        }

        public override List<PersistEntity> GetEntities()
        {
            // Appends the second entity to the base list, giving [Entity, SecondEntity]; either
            // may be null.
            var baseres = base.GetEntities();
            baseres.Add(_secondEntity);
            return baseres;
        }

        public override ResolveStatus Remove(List<Character> vendettaWinners, ResolveStatus status)
        {
            // Unlike the base class, this tests both entities whatever their type. A match clears
            // both entities and returns Failure; otherwise the given status is returned.
            if (vendettaWinners.Where(p => p == Entity).Count() > 0 || vendettaWinners.Where(p => p == SecondEntity).Count() > 0)
            {
                Entity = null;
                SecondEntity = null;
                return ResolveStatus.Failure;
            }
            return status;
        }


        public override void SaveToStream(Stream stream)
        {
            // The base fields are written first, then the second entity and its chain;
            // LoadFromStream reads in the same order.
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_secondEntity, stream);
            PersistEntitySerializer.WritePersistEntityList(_secondOwnerEntityList, stream);

        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _secondEntity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _secondOwnerEntityList = PersistEntitySerializer.ReadPersistEntityList<PersistEntity>(stream);
        }

        private PersistEntity _secondEntity;

        public PersistEntity SecondEntity
        {
            get
            {
                return _secondEntity;
            }
            set
            {
                _secondEntity = value;
            }
        }

        /// <summary>
        /// Owner chain of the second entity; starts empty rather than null.
        /// </summary>
        private List<PersistEntity> _secondOwnerEntityList = new List<PersistEntity>();

        public List<PersistEntity> SecondOwnerEntityList
        {
            get
            {
                return _secondOwnerEntityList;
            }
            set
            {
                _secondOwnerEntityList = value;
            }
        }
    }
}

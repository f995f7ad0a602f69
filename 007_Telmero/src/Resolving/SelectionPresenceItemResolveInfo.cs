/*
 * Holds a resolve result whose entities come from an extra presence list rather than from Entity,
 * which both factory methods set to null. Create fills a new stored object from a terminal node,
 * an owner chain and a list; CreatePresence copies those from another info into a new one. Remove
 * narrows the list to vendetta winners and reports Failure when none remain. SaveToStream and
 * LoadFromStream write and read the list after the base data, so both must keep that order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Resolving
{
    [System.Serializable]
    public class SelectionPresenceItemResolveInfo : SelectionItemResolveInfo
    {
        // здесь дополнительный список
        List<PersistEntity> _presenceSelectionList = new List<PersistEntity>();

        public static SelectionPresenceItemResolveInfo Create(List<PersistEntity> presenceSelectionList,
                                                              ISelectionTerminalNode terminalNode,
                                                              List<PersistEntity> chains,
                                                              string presenceTitle,
                                                              string treeKey)
        {
            var info = Repository.Game.RootDB.CreateAndSaveObject<SelectionPresenceItemResolveInfo>();
            info.Entity = null;
            if (terminalNode != null)
            {
                info._terminalNodePath = SelectionItemResolveInfo.RestoreSelectionPath(terminalNode);
            }
            info.OwnerEntityList = chains;
            // The caller's list is stored, not copied, so later changes to it show through here.
            info._presenceSelectionList = presenceSelectionList;
            info.FeedbackType = presenceTitle;
            info.TreeKey = treeKey;
            return info;
        }

        public static SelectionPresenceItemResolveInfo CreatePresence(SelectionPresenceItemResolveInfo info)
        {
            var clonedInfo = Repository.Game.RootDB.CreateAndSaveObject<SelectionPresenceItemResolveInfo>();
            clonedInfo.Entity = null;
            if (info.TerminalNode != null)
            {
                clonedInfo._terminalNodePath = SelectionItemResolveInfo.RestoreSelectionPath(info.TerminalNode);
            }
            clonedInfo.OwnerEntityList = info.OwnerEntityList;
            // The source and the copy share the same list object until one of them runs Remove,
            // which gives that one a new list.
            clonedInfo._presenceSelectionList = info.PresenceSelectionList;
            clonedInfo.FeedbackType = info.FeedbackType;
            clonedInfo.TreeKey = info.TreeKey;
            return clonedInfo;
        }

        public override List<PersistEntity> GetEntities()
        {
            // Returns a copy, so callers can change the result without touching the stored list.
            return new List<PersistEntity>(_presenceSelectionList);
        }

        public override ResolveStatus Remove(List<Character> vendettaWinners, ResolveStatus status)
        {
            if (_presenceSelectionList == null)
            {
                return status;
            }
            // Only the first entry is tested. A non-Character first entry, or an empty list, whose
            // FirstOrDefault is null, leaves the list and the status unchanged.
            PersistEntity check = _presenceSelectionList.FirstOrDefault();
            if (!(check is Character))
            {
                return status;
            }
            // Keeps the distinct characters that also appear in vendettaWinners and drops any
            // non-Character entries. Example: [A, B, C] with winners [B, D] becomes [B], and with
            // winners [D] it becomes empty and gives Failure.
            _presenceSelectionList = _presenceSelectionList.OfType<Character>()
                                                           .Intersect(vendettaWinners)
                                                           .OfType<PersistEntity>()
                                                           .ToList();
            if (_presenceSelectionList.Count == 0)
            {
                return ResolveStatus.Failure;
            }
            return status;
        }

        #region Serialization

        public List<PersistEntity> PresenceSelectionList
        {
            get
            {
                return _presenceSelectionList;
            }
            set
            {
                // The setter appends to the current list instead of replacing it, and a null value
                // is ignored.
                if (value != null)
                {
                    _presenceSelectionList.AddRange(value);
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList(
                _presenceSelectionList, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // Replaces the list rather than appending to it, unlike the property setter.
            _presenceSelectionList = PersistEntitySerializer.ReadPersistEntityList<PersistEntity>(stream);
        }

        #endregion
    }
}

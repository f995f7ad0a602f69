/*
 * Wraps a prerequisite for an initiator and wraps each of its items in a PrerequisiteItemEx.
 * Resolve reports failure if any item fails to resolve, yet keeps every item. This lets
 * PrerequisiteSystem still test each item, including items it checks despite a failed resolve.
 */
using Telmero.GameSystems;
using Telmero.Resolving;
using ContentModel;
using Storage;
using Telmero.Statistic;
using Telmero.Storage;
using System;
using System.Collections.Generic;
using System.IO;

namespace Telmero.Wrappers
{
    [Serializable]
    public class PrerequisiteEx : WrapperBase
    {
        public Prerequisite Prerequisite
        {
            get
            {
                // Null when the wrapped entity is not a Prerequisite.
                return Entity as Prerequisite;
            }
        }

        public virtual PrerequisiteLogicalType LogicalType
        {
            get
            {
                return Prerequisite.LogicalType;
            }
        }

        private List<PrerequisiteItemEx> _items = new List<PrerequisiteItemEx>();

        public List<PrerequisiteItemEx> Items
        {
            get
            {
                return _items;
            }
        }

        public override void Resolve()
        {
            // Starts as success; a missing prerequisite leaves no items, which PrerequisiteSystem
            // treats as passing.
            ResolveStatus = ResolveStatus.Success;
            if (Prerequisite != null)
            {
                foreach (var item in Prerequisite.Items)
                {
                    // Items are appended to the existing list. A failed item sets the status but
                    // doesn't stop the loop.
                    var itemEx = WrapperProvider.WrapOtherEntity<PrerequisiteItemEx>(Initiator, item);
                    if (itemEx.ResolveStatus == ResolveStatus.Failure)
                    {
                        ResolveStatus = ResolveStatus.Failure;
                    }
                    _items.Add(itemEx);
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntityList(_items, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // Replaces the item list with the one read from the stream.
            _items = PersistEntitySerializer.ReadPersistEntityList<PrerequisiteItemEx>(stream);
        }
    }
}

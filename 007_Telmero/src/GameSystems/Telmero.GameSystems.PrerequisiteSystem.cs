/*
 * Evaluates prerequisites for an initiating entity and remembers which ones have passed at least
 * once. CheckPrerequisite combines the CheckPrereqItem results for each wrapped item with OR or
 * AND logic. On success it records the prerequisite's Guid in _prerequisites. CheckPrereqItem
 * consults that record, so an item's occurrence chance applies only until its prerequisite first
 * passes. The record is saved and loaded with the system's other state, so it carries across saved
 * games.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
    [Serializable]
    public class PrerequisiteSystem : BaseSystem
    {
        /// <summary>
        /// Writes base state first and the passed-prerequisite record after it; LoadFromStream
        /// reads in the same order, so the two must stay aligned.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteDictionary(_prerequisites, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionary(_prerequisites, stream);
        }

        /// <summary>
        /// Wraps the raw prerequisite for the initiator before evaluating it, so item resolution
        /// and the checkers see that initiator.
        /// </summary>
        public bool CheckPrerequisite(PersistEntity initiator, Prerequisite prerequisite)
        {
            return CheckPrerequisite(initiator, WrapperProvider.WrapPrerequisite(initiator, prerequisite));
        }

        public bool CheckPrerequisite(PersistEntity initiator, PrerequisiteEx prerequisite)
        {
            // A missing prerequisite, or one with no items, always passes.
            if (prerequisite == null || prerequisite.Items.Count == 0)
            {
                return true;
            }
            var type = prerequisite.LogicalType;
            var result = true;
            // OR stops at the first passing item, and every other logical type is treated as AND
            // and stops at the first failing item. Because of the early exit, later items are not
            // checked and make no chance rolls; e.g. OR over [pass, fail] checks only the first
            // item.
            if (type == PrerequisiteLogicalType.Bitwise_OR)
            {
                result = false;
                foreach (var item in prerequisite.Items)
                {
                    if (CheckPrereqItem(initiator, item, prerequisite.Prerequisite.Guid))
                    {
                        result = true;
                        break;
                    }
                }
            }
            else
            {
                result = true;
                foreach (var item in prerequisite.Items)
                {
                    if (!CheckPrereqItem(initiator, item, prerequisite.Prerequisite.Guid))
                    {
                        result = false;
                        break;
                    }
                }
            }
            // Only a passing prerequisite is recorded, once per Guid; from then on its items skip
            // the occurrence roll.
            if (result && !_prerequisites.ContainsKey(prerequisite.Prerequisite.Guid))
            {
                _prerequisites.Add(prerequisite.Prerequisite.Guid, prerequisite.Prerequisite);
            }
            return result;
        }

        /// <summary>
        /// Guids of prerequisites that have passed at least once; persisted by SaveToStream and
        /// LoadFromStream.
        /// </summary>
        private readonly Dictionary<Guid, Prerequisite> _prerequisites = new Dictionary<Guid, Prerequisite>();

        private bool CheckPrereqItem(PersistEntity initiator, PrerequisiteItemEx itemEx, Guid prerequisiteId)
        {
            var result = false;

            var nonNegativ = false;
            // An item whose left prerequisite starts with one of these three codes is still
            // checked even when its wrapper failed to resolve.
            if (itemEx.PrerequisiteItem.LeftPrerequisite != null && itemEx.PrerequisiteItem.LeftPrerequisite.StartsWith(450001, 450002, 450022))
            {
                nonNegativ = true;
            }
            if (itemEx.ResolveStatus == Telmero.Resolving.ResolveStatus.Failure && !nonNegativ)
            {
                return false;
            }
            // With no checker for the item, the result stays false.
            var checker = PrerequisiteCheckerProvider.GetChecker(itemEx);
            if (checker != null)
            {
                result = checker.Check(initiator, itemEx);
            }

            // Until the prerequisite has passed once, a passing item must also win a chance roll
            // when its occurrence value is strictly between 0 and 100. E.g. 30 rolls, while 0 or
            // 100 keeps the checker's result unchanged.
            if (!_prerequisites.ContainsKey(prerequisiteId))
            {
                if (result)
                {
                    var value = itemEx.OccurenceValue;
                    if (value > 0 && value < 100)
                    {
                        result = ChanceGenerator.ChanceLessOrEqualRealized(value);
                    }
                }
            }
            return result;
        }
    }
}

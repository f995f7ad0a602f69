/*
 * Builds the section-info objects that feedback records store for their targets and subjects, and
 * maps between those objects and their type enum. The resolve-info overload picks a section class
 * from the runtime type of the selection: presence selections give a list of entity Guids plus an
 * owner, relation selections give two entity Guids, and anything else gives a single entity Guid.
 * The other two methods turn a type enum into an empty instance and back again.
 */
using System;
using Telmero.Resolving;
using Telmero.Storage;
using Storage;
namespace Telmero.Feedback
{
    public static class EffectSectionInfoFactory
    {
        public static EffectSectionInfo GetEffectSectionInfo(SelectionItemResolveInfo sectionResolvingInfo)
        {
            // A null selection gives a null section info rather than throwing.
            if (sectionResolvingInfo == null)
            {
                return null;
            }

            EffectSectionInfo effectInfo;
            if (sectionResolvingInfo is SelectionPresenceItemResolveInfo)
            {
                effectInfo = new PresenceEntitiesEffectSectionInfo()
                {
                    Title = sectionResolvingInfo.TerminalNode == null ? string.Empty : sectionResolvingInfo.TerminalNode.TerminalType 
                };
                var presenceInfo = (PresenceEntitiesEffectSectionInfo)effectInfo;
                presenceInfo.OwnerExtendedInfo = sectionResolvingInfo.FeedbackType;
                var ownerList = sectionResolvingInfo.OwnerEntityList;
                if (ownerList != null && ownerList.Count>0)
                {
                    // Only the last entry of the owner list becomes the owner; an empty or null
                    // list leaves OwnerEntityGuid unset.
                    presenceInfo.OwnerEntityGuid = sectionResolvingInfo.OwnerEntityList[ownerList.Count - 1].Guid;
                }
                // Each entity in the presence selection contributes its Guid, in the order the
                // selection lists them.
                foreach (var presenceEntity in (sectionResolvingInfo as SelectionPresenceItemResolveInfo).PresenceSelectionList)
                {
                    presenceInfo.EntitiesGuids.Add(presenceEntity.Guid);
                }
            }
            else if (sectionResolvingInfo is SelectionRelationItemResolveInfo)
            {
                effectInfo = new TwoEntitiesEffectSectionInfo()
                {
                    Title = sectionResolvingInfo.TerminalNode == null ? string.Empty : sectionResolvingInfo.TerminalNode.TerminalType
                };
                var twoEntitiesEffectSectionInfo = (TwoEntitiesEffectSectionInfo)effectInfo;
                // For a relation, the selection's own entity becomes the first entity and its
                // SecondEntity becomes the second; CombatFeedbackRecordItem reads them back in
                // that order as initiator and rival.
                twoEntitiesEffectSectionInfo.FirstEntityGuid = sectionResolvingInfo.Entity.Guid;
                twoEntitiesEffectSectionInfo.SecondEntityGuid = (sectionResolvingInfo as SelectionRelationItemResolveInfo).SecondEntity.Guid;
            }
            else 
            {
                effectInfo = new EntityEffectSectionInfo()
                {
                    Title = sectionResolvingInfo.TerminalNode == null ? string.Empty : sectionResolvingInfo.TerminalNode.TerminalType
                };
                // A concrete entity is used first. Failing that, an attribute terminal type is
                // resolved to the game's attribute entity for that attribute. If neither applies,
                // EntityGuid is left unset.
                if (sectionResolvingInfo.Entity != null)
                {
                    (effectInfo as EntityEffectSectionInfo).EntityGuid = sectionResolvingInfo.Entity.Guid;
                }
                else if (sectionResolvingInfo.TerminalNode != null && TerminalNodeHelper.IsAttributeTerminalNode(sectionResolvingInfo.TerminalNode.TerminalType))
                {
                    (effectInfo as EntityEffectSectionInfo).EntityGuid = Repository.Game.SystemObjects.GetAttributeEntity(TerminalNodeHelper.GetAttributeType(sectionResolvingInfo.TerminalNode.TerminalType)).Guid;
                }
            }
            return effectInfo;
        }

        /// <summary>
        /// Creates an empty section info for a given type, to be filled in afterwards; None or any
        /// unlisted value gives null.
        /// </summary>
        public static EffectSectionInfo GetEffectSectionInfo(EffectSectionInfoType type)
        {
            switch (type)
            {
                case EffectSectionInfoType.EntitySectionInfo:
                    return new EntityEffectSectionInfo();
                case EffectSectionInfoType.TwoEntitiesSectionInfo:
                    return new TwoEntitiesEffectSectionInfo();
                case EffectSectionInfoType.PresenceEntitiesSectionInfo:
                    return new PresenceEntitiesEffectSectionInfo();
                default:
                    return null;
            }
        }

        /// <summary>
        /// This is the reverse of the overload above. A null or unrecognized info gives None,
        /// because the type tests fail on null.
        /// </summary>
        public static EffectSectionInfoType GetSectionInfoType(EffectSectionInfo info)
        {
            if (info is PresenceEntitiesEffectSectionInfo)
                return EffectSectionInfoType.PresenceEntitiesSectionInfo;
            if (info is TwoEntitiesEffectSectionInfo)
                return EffectSectionInfoType.TwoEntitiesSectionInfo;
            if (info is EntityEffectSectionInfo)
                return EffectSectionInfoType.EntitySectionInfo;
            return EffectSectionInfoType.None;
        }
    }
}

/*
 * Resolves one prerequisite condition against the initiator and keeps the resolve results for its
 * left and right selection paths. Only items of the Value type are resolved; any other type
 * succeeds at once. The left path must always resolve. When its tree name is EXISTENCE, the right
 * path is required and resolved with a familiar mapped to its owning character. For other trees
 * the right path is optional and is resolved with the initiator cast to Character. Both results
 * are saved and loaded after the base data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Storage;
using Telmero.Resolving;


namespace Telmero.Wrappers
{
    [Serializable]
    public class PrerequisiteItemEx : WrapperBase
    {
        private SelectionItemResolveInfo _leftPrerequisiteInfo;
        private SelectionItemResolveInfo _rightPrerequisiteInfo;


        public ContentModel.PrerequisiteItem PrerequisiteItem { get { return Entity as ContentModel.PrerequisiteItem; } }
        
        public SelectionItemResolveInfo LeftPrerequisiteInfo { get { return _leftPrerequisiteInfo; } }
        public SelectionItemResolveInfo RightPrerequisiteInfo { get { return _rightPrerequisiteInfo; } }
        
        public ContentModel.PrerequisiteComparator Comporator { get { return PrerequisiteItem.Comparator; } }
        public virtual int Value { get { return PrerequisiteItem.Value; } }
        public virtual ContentModel.PrerequisiteItemType ItemType { get { return PrerequisiteItem.ItemType; } }
        public virtual ContentModel.DateAM LeftDate { get { return PrerequisiteItem.LeftDate; } }
        public virtual ContentModel.DateAM RightDate { get { return PrerequisiteItem.RightDate; } }
        public virtual bool IsOccurence { get { return PrerequisiteItem.IsOccurence; } }
        public virtual int OccurenceValue { get { return PrerequisiteItem.OccurenceValue; } }

        #region Methods

        /// <summary>
        /// A Character is returned as is. A Familiar maps to the first character whose Familiar has
        /// the same Id. Anything else gives null.
        /// </summary>
        private ContentModel.Character NormalizeInitiator(ContentModel.PersistEntity entity)
        {
            if (entity is ContentModel.Character)
            {
                return entity as ContentModel.Character;
            }
            else if (entity is ContentModel.Familiar)
            {
                List<ContentModel.Character> characters = Storage.Repository.GetList<ContentModel.Character>();
                return characters.Where(p => p.Familiar.Id == entity.Id).FirstOrDefault();
            }
            return null;
        }

        public override void Resolve()
        {
            // Status starts as Success, and each failing check overwrites it. An item with no
            // PrerequisiteItem counts as a success.
            ResolveStatus = ResolveStatus.Success;
            if (PrerequisiteItem == null) { return; }

            if (PrerequisiteItem.ItemType == ContentModel.PrerequisiteItemType.Value)
            {
                // A Value item needs a non-empty left path.
                if (PrerequisiteItem.LeftPrerequisite == null || PrerequisiteItem.LeftPrerequisite.Path.Count == 0)
                {
                    ResolveStatus = ResolveStatus.Failure;
                    return;
                }

                _leftPrerequisiteInfo = Storage.Repository.Game.ResolvingSystem.Resolve(NormalizeInitiator(Initiator), PrerequisiteItem.LeftPrerequisite, null);

                if (_leftPrerequisiteInfo == null)
                {
                    ResolveStatus = ResolveStatus.Failure;
                    return;
                }

                // ToUpper makes the EXISTENCE test ignore letter case.
                string leftName = SelectionTreeHelper.GetTreeName(PrerequisiteItem.LeftPrerequisite.Path).ToUpper();
                if (leftName == "EXISTENCE")
                {
                    if (PrerequisiteItem.RightPrerequisite == null || PrerequisiteItem.RightPrerequisite.Path.Count == 0)
                    {
                        ResolveStatus = ResolveStatus.Failure;
                        return;
                    }

                    _rightPrerequisiteInfo = Storage.Repository.Game.ResolvingSystem.Resolve(NormalizeInitiator(Initiator), PrerequisiteItem.RightPrerequisite, null);

                    // Under EXISTENCE, an unresolved right path fails only when Value is 0. With a
                    // nonzero Value, the null right info is kept and resolution succeeds.
                    if (_rightPrerequisiteInfo == null && PrerequisiteItem.Value == 0)
                    {
                        ResolveStatus = ResolveStatus.Failure;
                        return;
                    }
                }
                else
                {
                    // The right path is optional here, but when present it must resolve. The
                    // initiator is cast straight to Character, so a familiar is not mapped to its
                    // owner.
                    if (PrerequisiteItem.RightPrerequisite != null && PrerequisiteItem.RightPrerequisite.Path.Count != 0)
                    {
                        _rightPrerequisiteInfo = Storage.Repository.Game.ResolvingSystem.Resolve(Initiator as ContentModel.Character, PrerequisiteItem.RightPrerequisite, null);
                        if (_rightPrerequisiteInfo == null)
                        {
                            ResolveStatus = ResolveStatus.Failure;
                        }
                    }
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The left info is written before the right, matching the read order in
            // LoadFromStream.
            ContentModel.PersistEntitySerializer.WritePersistEntity(_leftPrerequisiteInfo, stream);
            ContentModel.PersistEntitySerializer.WritePersistEntity(_rightPrerequisiteInfo, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _leftPrerequisiteInfo = ContentModel.PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
            _rightPrerequisiteInfo = ContentModel.PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
        }

        #endregion Methods
    }
}

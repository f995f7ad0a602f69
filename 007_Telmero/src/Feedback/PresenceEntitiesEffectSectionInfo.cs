/*
 * Holds an owner entity, free-form owner text and a list of entities for an effect feedback
 * section, stored as Guids and turned into PersistEntity objects through Repository each time a
 * property is read. The three fields are written after the base section's data and read back in
 * the same order, so SaveToStream and LoadFromStream must change together. GetEntities hands the
 * resolved list to code that works with the base section type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Storage;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class PresenceEntitiesEffectSectionInfo : EffectSectionInfo
    {
        #region Fields

        private Guid _ownerEntity = Guid.Empty;
        private string _ownerExtendedInfo = String.Empty;
        private List<Guid> _entities;

        #endregion

        #region Properties

        public Guid OwnerEntityGuid
        {
            get { return _ownerEntity; }
            set { _ownerEntity = value; }
        }

        public PersistEntity OwnerEntity
        {
            get
            {
                return Repository.GetObject(OwnerEntityGuid);
            }
        }

        public string OwnerExtendedInfo
        {
            get { return _ownerExtendedInfo; }
            set { _ownerExtendedInfo = value; }
        }

        public List<Guid> EntitiesGuids
        {
            // The list is created on first read, including after a null has been assigned through
            // the setter, so callers can add Guids without checking for null.
            get { if (_entities == null) _entities = new List<Guid>(); return _entities; }
            set { _entities = value; }
        }

        public List<PersistEntity> Entities
        {
            get
            {
                // A new list is built on every read, with one Repository lookup per Guid in the
                // same order, so adding to or removing from the result leaves EntitiesGuids
                // unchanged.
                List<PersistEntity> entities = new List<PersistEntity>();
                for (int i = 0; i < EntitiesGuids.Count; i++)
                {
                    entities.Add(Repository.GetObject(EntitiesGuids[i]));
                }
                return entities;
            }
        }
        #endregion

        #region Serialization

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteGuid(_ownerEntity, stream);
            PersistEntitySerializer.WriteString(_ownerExtendedInfo, stream);
            // Uses the field rather than the lazy property, so saving does not create the list.
            PersistEntitySerializer.WriteGuidList(_entities, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _ownerEntity = PersistEntitySerializer.ReadGuid(stream);
            _ownerExtendedInfo = PersistEntitySerializer.ReadString(stream);
            _entities = PersistEntitySerializer.ReadGuidList(stream);
        }
        #endregion

        #region IPresenceContainer implementation

        public override List<PersistEntity> GetEntities()
        {
            return Entities;
        }
        #endregion
    }
}

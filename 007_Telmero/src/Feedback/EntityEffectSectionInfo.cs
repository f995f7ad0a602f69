/*
 * Effect section that refers to one persisted entity by Guid. The Guid is written and read after
 * the base section's data, and the entity is looked up in the repository on every access rather
 * than cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class EntityEffectSectionInfo : EffectSectionInfo
    {
        private Guid _entity = Guid.Empty;

        public Guid EntityGuid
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

        public PersistEntity Entity
        {
            get 
            {
                return Repository.GetObject(EntityGuid);
            }
        }

        #region RepositoryObject and PersistEntity Members...
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteGuid(_entity, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _entity = PersistEntitySerializer.ReadGuid(stream);
        }
        #endregion

        /// <summary>
        /// Yields an empty list when the Guid is empty or unknown to the repository, otherwise a
        /// list holding just that one entity.
        /// </summary>
        public override List<PersistEntity> GetEntities()
        {
            List<PersistEntity> entities = new List<PersistEntity>();
            if (Entity != null)
            {
                entities.Add(Entity);
            }
            return entities;
        }
    }
}

/*
 * Base for persistent wrappers that pair a content Entity with the Initiator that triggered it and
 * track how far resolution got. Subclasses implement Resolve to build their state and set
 * ResolveStatus. Persistence chains to PersistEntity first, then writes the initiator, the entity
 * and the status.
 */
using System;
using System.IO;
using ContentModel;
using Telmero.Resolving;

namespace Telmero.Wrappers
{
    [Serializable]
    public abstract class WrapperBase : PersistEntity
    {
        private PersistEntity _initiator;
        private PersistEntity _entity;
        protected ResolveStatus _resolveStatus;

        /// <summary>
        /// Инициатор действия, вызвавший его автоматически или игроком
        /// </summary>
        public PersistEntity Initiator
        {
            get { return _initiator; }
            set { _initiator = value; }
        }

        #region Resolving Members

        public virtual ResolveStatus ResolveStatus
        {
            get { return _resolveStatus; }
            set { _resolveStatus = value; }
        }

        #endregion

        /// <summary>
        /// Выполняем связывание
        /// </summary>
        public abstract void Resolve();

        public PersistEntity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        protected override string GetDisplayName()
        {
            // Falls back to an empty name when no entity is wrapped, so the display name never
            // dereferences null.
            if (Entity != null) return Entity.DisplayName;
            return string.Empty;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_initiator, stream);
            PersistEntitySerializer.WritePersistEntity(_entity, stream);
            PersistEntitySerializer.WriteByte((byte)_resolveStatus, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            // Reads the fields in exactly the order SaveToStream wrote them, and casts the status
            // byte straight back to ResolveStatus.
            base.LoadFromStream(stream);
            _initiator = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _entity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _resolveStatus = (ResolveStatus)PersistEntitySerializer.ReadByte(stream);
        }



    }


}

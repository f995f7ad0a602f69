/*
 * An existence condition that carries an entity and a remove-all flag. Beyond the base behavior,
 * it only persists these two fields after the base data.
 */
namespace Telmero.Statistic
{
    using ContentModel;
    using System;
    using System.IO;

    [Serializable]
    public class RemoveValueCondition : ExistenceCondition
    {
        private bool _removeAll;
        private PersistEntity _entity;

        public bool RemoveAll
        {
            get
            {
                return this._removeAll;
            }
            set
            {
                this._removeAll = value;
            }
        }

        public PersistEntity Entity
        {
            get
            {
                return this._entity;
            }
            set
            {
                this._entity = value;
            }
        }

        /// <summary>
        /// The flag is written before the entity, and LoadFromStream reads them in that same order.
        /// The stored format depends on that order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteBoolean(this._removeAll, stream);
            PersistEntitySerializer.WritePersistEntity(this._entity, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            this._removeAll = PersistEntitySerializer.ReadBoolean(stream);
            // The entity is read back through the general PersistEntity type, so callers that need
            // a specific type must cast it.
            this._entity = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
        }
    }
}

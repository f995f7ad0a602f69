/*
 * Pairs an InformationLevel with a wrapped ExistenceCondition and persists both after the base
 * data: the level as a single byte, then the wrapped condition as a persisted entity.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Objects;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    /// <summary>
    /// Wraps another existence condition and adds an information level. Every check and lifecycle
    /// call is passed to the wrapped condition; Check also fails once this wrapper is destroyed.
    /// </summary>
    [Serializable]
    public class InformationLevelCondition : ExistenceCondition
    {
        #region Properties

        public InformationLevel InformationLevel
        {
            get { return _informationLevel; }
            set { _informationLevel = value; }
        }

        public ExistenceCondition ExistenceCondition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        #endregion

        private InformationLevel _informationLevel;
        private ExistenceCondition _condition;

        /// <summary>
        /// All delegating members read the wrapped condition directly, so one must be assigned
        /// before they are used.
        /// </summary>
        public override bool Initialized
        {
            get { return _condition.Initialized; }
        }

        public override bool Check()
        {
            // The wrapper's own base check runs first; if it fails, the wrapped condition is not
            // checked at all.
            return base.Check() && _condition.Check();
        }
        
        public override bool NeedCheck( TimeBasePointer checkHour )
        {
            return _condition.NeedCheck( checkHour );
        }

        public override void Initialize( TimeBasePointer startDate )
        {
            _condition.Initialize( startDate );
        }

        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            // The level is stored as one byte, so InformationLevel values must lie in 0 to 255 to
            // survive a save and load.
            ContentModel.PersistEntitySerializer.WriteByte( (Byte)_informationLevel, stream );
            ContentModel.PersistEntitySerializer.WritePersistEntity( _condition, stream );
        }
        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            // The read order mirrors SaveToStream: base data, then the level byte, then the
            // wrapped condition.
            _informationLevel = (InformationLevel)ContentModel.PersistEntitySerializer.ReadByte( stream );
            _condition = ContentModel.PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>( stream );
        }
    }
}

/*
 * Execution context for rolls that adds a stress bonus and a flag for using blackmail. One Create
 * overload starts a context from an initiator and an existence condition; the other derives one
 * from a parent context. Both extra values are persisted after the base data as an Int32 followed
 * by a Boolean.
 */
using System;
using System.IO;
using Telmero.GameSystems;
using Telmero.Wrappers;
using ContentModel;
using Telmero.Statistic;
using Telmero.Roll;

namespace Telmero.Storage
{
    [Serializable]
    public class RollExecutionContext : ExecutionContext
    {
        public static RollExecutionContext Create( PersistEntity initiator, WrapperBase compiledContext, ExistenceCondition condition )
        {
            return Create<RollExecutionContext>( initiator, compiledContext, condition );
        }

        public static RollExecutionContext Create( ExecutionContext parent, WrapperBase compiledContext )
        {
            return Create<RollExecutionContext>( parent, compiledContext );
        }

        public int StressBonus
        {
            get { return _stressBonus; }
            set { _stressBonus = value; }
        }
        
        public bool UseBlackmail
        {
            get { return _useBlackmail; }
            set { _useBlackmail = value; }
        }

        private int _stressBonus;
        private bool _useBlackmail;

        /// <summary>
        /// The stress bonus is written before the blackmail flag. LoadFromStream reads them in the
        /// same order, so the two methods must change together.
        /// </summary>
        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            PersistEntitySerializer.WriteInt32( _stressBonus, stream );
            PersistEntitySerializer.WriteBoolean( _useBlackmail, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            _stressBonus = PersistEntitySerializer.ReadInt32( stream );
            _useBlackmail = PersistEntitySerializer.ReadBoolean( stream );
        }
    }
}

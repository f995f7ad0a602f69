/*
 * Execution context for effects that can carry a RollResult. When a roll is attached, Power is
 * read from and written to the roll instead of the base context. The roll is persisted after the
 * base data and may be absent.
 */
using System.IO;
using Telmero.Roll;
using Telmero.Wrappers;

namespace Telmero.Storage
{
    public class EffectExecutionContext : ExecutionContext
    {
        public static EffectExecutionContext Create( ExecutionContext parent, WrapperBase compiledContext )
        {
            return Create<EffectExecutionContext>( parent, compiledContext );
        }

        public static EffectExecutionContext Create( ExecutionContext parent, WrapperBase compiledContext, RollResult rollResult )
        {
            // The roll is attached after the generic factory has built the context, so both
            // overloads share the same construction path.
            EffectExecutionContext context = Create<EffectExecutionContext>( parent, compiledContext );
            context._rollResult = rollResult;

            return context;
        }

        public EffectEx Effect
        {
            // This cast throws if the compiled context is not an EffectEx.
            get { return ( EffectEx )CompiledContext; }
        }

        public RollResult RollResult
        {
            get { return _rollResult; }
            set { _rollResult = value; }
        }

        public override int Power
        {
            get
            {
                // With a roll attached, the roll's Power is returned and the base Power is
                // ignored.
                if( _rollResult != null )
                {
                    return _rollResult.Power;
                }
                else
                {
                    return base.Power;
                }
            }

            set
            {
                if( _rollResult == null )
                {
                    base.Power = value;
                }
                else
                {
                    // With a roll attached, the value becomes the initiator's power, the target's
                    // power is reset to 0, and the base Power is left untouched.
                    _rollResult.InitiatorPower = value;
                    _rollResult.TargetPower = 0;
                }
            }
        }

        private RollResult _rollResult;

        public override void SaveToStream( Stream stream )
        {
            base.SaveToStream( stream );

            ContentModel.PersistEntitySerializer.WritePersistEntity( _rollResult, stream );
        }

        public override void LoadFromStream( Stream stream )
        {
            base.LoadFromStream( stream );

            // Loading mirrors SaveToStream, so the roll field is restored from the same stream
            // position, including when none was saved.
            _rollResult = ContentModel.PersistEntitySerializer.ReadPersistEntity<RollResult>( stream );
        }

    }
}

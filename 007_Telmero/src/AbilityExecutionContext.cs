/*
 * Gives AbilityExecutionContext its own factory methods in place of the base ExecutionContext
 * ones. Each forwards to the generic Create, starting either from an initiator, a compiled context
 * and an existence condition, or from a parent context.
 */
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.Statistic;

namespace Telmero
{
    public class AbilityExecutionContext : ExecutionContext
    {
        public new static AbilityExecutionContext Create(PersistEntity initiator, WrapperBase compiledContext, ExistenceCondition condition)
        {
            return Create<AbilityExecutionContext>(initiator, compiledContext, condition);
        }

        public new static AbilityExecutionContext Create(ExecutionContext parent, WrapperBase compiledContext)
        {
            return Create<AbilityExecutionContext>(parent, compiledContext);
        }
    }
}

/*
 * A single Completed notification, with no arguments or result, that implementers provide.
 */
namespace Telmero.Resolving
{
    public interface IPlayerStepExecutor
    {
        void Completed();
    }
}

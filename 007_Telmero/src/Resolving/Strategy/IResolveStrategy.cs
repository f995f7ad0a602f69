/*
 * A settable processing state plus a ProcessNodes call that returns a SelectionItemResolveInfo.
 */
namespace Telmero.Resolving.Strategy
{
    public interface IResolveStrategy
    {
        ResolveProcessingState ProcessingState { get; set; }
        SelectionItemResolveInfo ProcessNodes();
    }
}

/*
 * Container view contract that also exposes its story view.
 */
using Telmero.Common.View;

namespace Telmero.Core.Interfaces
{
    public interface IMainContainerView:IContainerView
    {
        IStoryView StoryView { get; }
    }
}

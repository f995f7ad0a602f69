/*
 * Content view contract that also reports its story name.
 */
using Telmero.Common.View;

namespace Telmero.Core.Interfaces
{
    public interface IStoryView:IContentView
    {
        string StoryName { get; }
    }
}

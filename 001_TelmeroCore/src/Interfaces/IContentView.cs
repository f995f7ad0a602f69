/*
 * View contract that adds a settable vertical offset.
 */
using Telmero.Common.View;

namespace Telmero.Core.Interfaces
{
    public interface IContentView: IView
    {
        double VerticalOffset { get; set; }
    }
}

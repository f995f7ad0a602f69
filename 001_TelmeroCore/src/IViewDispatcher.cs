/*
 * Contract for looking up views by identity and holding the central view.
 */
using Telmero.Common.View;

namespace Telmero.Core
{
    public interface IViewDispatcher
    {
        IView GetView(ViewIdentity viewIdentity);

        IView CentralView { get; set; }
    }
}

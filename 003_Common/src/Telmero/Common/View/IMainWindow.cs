using System.Windows;
using System.Windows.Threading;
using Telmero.Common.Commands;

namespace Telmero.Common.View
{
    /// <summary>
    /// The application window that receives dispatched commands and hosts the main container.
    /// </summary>
    public interface IMainWindow
    {
        Dispatcher Dispatcher { get; }

        FrameworkElement MainContainer { get; }

        void Process(IView source, ICommand command);
    }
}

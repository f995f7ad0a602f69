using Telmero.Common.Commands;

namespace Telmero.Common.View
{
    /// <summary>
    /// A view that has an identity, is initialised with a command parameter, handles commands and
    /// keeps a vertical scroll offset.
    /// </summary>
    public interface IView
    {
        ViewIdentity ViewIdentity { get; }

        double VerticalOffset { get; set; }

        void Initialize(ICommandParam param);

        void Process(IView source, ICommand command);
    }
}

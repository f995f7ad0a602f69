namespace Telmero.Common.View
{
    /// <summary>
    /// A top-level view hosted by the main window's container; it adds nothing to IView.
    /// </summary>
    public interface IContainerView : IView
    {
    }
}

namespace Telmero.Core.Interfaces
{
    /// <summary>
    /// A view hosted as the content of a side panel (RightPanel, LeftPanel); it is a scrollable
    /// content view.
    /// </summary>
    public interface IContextView : IContentView
    {
    }
}

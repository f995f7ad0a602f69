namespace Telmero.Common.View
{
    /// <summary>
    /// Marker for the state object a view may expose; it declares no members of its own.
    /// </summary>
    public interface IViewState
    {
    }
}

namespace Telmero.Common.Commands
{
    /// <summary>
    /// Marker for the result a command handler leaves on the dispatcher; readers cast to the
    /// concrete result type.
    /// </summary>
    public interface ICommandResult
    {
    }
}

namespace Telmero.Common.Commands
{
    /// <summary>
    /// Marker for command parameters; receivers cast to the concrete parameter type they expect.
    /// </summary>
    public interface ICommandParam
    {
    }
}

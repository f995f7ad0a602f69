namespace Telmero.Common.Commands
{
    /// <summary>
    /// A command as seen by its receivers: a key and an optional parameter.
    /// </summary>
    public interface ICommand
    {
        CommandEnum CommandKey { get; }

        ICommandParam Param { get; }
    }
}

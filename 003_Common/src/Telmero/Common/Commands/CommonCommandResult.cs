/*
 * Command result that carries only a success flag for callers.
 */
namespace Telmero.Common.Commands
{
    public class CommonCommandResult : ICommandResult
    {
        public bool Success { get; set; }
    }
}

/*
 * A plain command object that pairs a CommandEnum key with an optional parameter, with
 * constructors for neither, the key alone, or both.
 */
namespace Telmero.Common.Commands
{
    public class Command : ICommand
    {
        public Command()
        {
        }

        public Command(CommandEnum commandKey)
        {
            CommandKey = commandKey;
        }

        public Command(CommandEnum commandKey, ICommandParam param)
        {
            CommandKey = commandKey;
            Param = param;
        }

        public CommandEnum CommandKey { get; set; }

        public ICommandParam Param { get; set; }
    }
}

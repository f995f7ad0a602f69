/*
 * Passes each command straight to MediaSystem, with no filtering or state.
 */
using Telmero.Common.Commands;
using Telmero.GameSystems;

namespace Telmero.Core
{
    public static class MusicDispatcher
    {
        public static void ProcessCommand(ICommand command)
        {
            MediaSystem.ProcessCommand(command);
        }
    }
}

/*
 * Carries, as one command parameter, the player step choices, their actions, the executor that
 * handles the step and a flag for additional options.
 */
using System.Collections.Generic;

using Telmero.Common.Commands;
using Telmero.Wrappers;

namespace Telmero.Resolving
{
    public class ConfirmationParam : ICommandParam
    {
        public List<PlayerStepChoice> Confirmations { get; set; }

        public List<ActionEx> Actions { get; set; }

        public IPlayerStepExecutor Executor { get; set; }

        public bool IsAdditionalOptionsEnabled { get; set; }
    }
}

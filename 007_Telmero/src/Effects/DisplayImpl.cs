/*
 * Effect that shows a Display entity's text to the player. It reads the resolved subject, puts its
 * text into a command parameter named "Text", and sends a MESSAGE command through the shared
 * dispatcher.
 */
using System;
using Telmero.Storage;

using ContentModel;
using Telmero.GameSystems;
using Telmero.Common;
using Telmero.Common.Commands;
using Telmero.Common.View;

namespace Telmero.Effects
{
    [Serializable]
    public class DisplayImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            // If any link in the subject chain is missing, the effect fails before the cast below
            // can run.
            if (innerContext.Effect.ResolvingInfo == null || innerContext.Effect.ResolvingInfo.Subject == null || innerContext.Effect.ResolvingInfo.Subject.Entity == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            Display display = (Display)innerContext.Effect.ResolvingInfo.Subject.Entity;
            CommandParam param = new CommandParam() { Identity = "Text" };
            param.SetValue("Text", ((NamedText)display).Text);
            CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.MESSAGE, param));
            return SystemExecutionResult.Success;
        }
    }
}

/*
 * Plays music or a sound for an effect by sending a command through the dispatcher singleton. The
 * command carries the resolved subject entity and the effect value as duration. A missing resolved
 * subject fails without sending anything. A negative value sends a Music command with no entity,
 * and a Sound subject switches the command to Sound.
 */
using System;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.GameSystems;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Effects
{
    [Serializable]
    public class MusicImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {

            // Each link of the resolving chain is checked, so any null returns DefaultFailure
            // before a command is built.
            if (innerContext.Effect.ResolvingInfo == null || innerContext.Effect.ResolvingInfo.Subject == null || innerContext.Effect.ResolvingInfo.Subject.Entity == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            PersistEntity music = null;

            CommandEnum command = CommandEnum.Music;
            // A negative value leaves music null, so the command carries no entity. A subject that
            // is neither Music nor Sound does the same.
            if (innerContext.Effect.Effect.Value >= 0)
            {
                if (innerContext.Effect.ResolvingInfo.Subject.Entity is Music)
                {
                    music = innerContext.Effect.ResolvingInfo.Subject.Entity;
                }
                else if (innerContext.Effect.ResolvingInfo.Subject.Entity is Sound)
                {
                    music = innerContext.Effect.ResolvingInfo.Subject.Entity;
                    command = CommandEnum.Sound;
                }
            }
            // Music and Sound commands share this identity and these keys. The duration is the raw
            // effect value, even when negative.
            CommandParam param = new CommandParam{ Identity = "Music" };
            param.SetValue("Music", music);
            param.SetValue("MusicDuration", innerContext.Effect.Effect.Value);

            CommandDispatcher.Instance.SendCommand(
                (IView)null,
                new Command(command,  param));
             
            // Success is returned once the command is sent, whatever the subject was.
            return SystemExecutionResult.Success;
        }
    }
}

/*
 * Evaluates a subject that resolves to a statistic, and acts only on the chance-of-discovery
 * statistic. For that statistic it rolls a reprimand for each character target, and it succeeds if
 * any roll succeeds. Any other statistic, a missing terminal node, or a missing target or subject
 * yields the default failure.
 */
using Telmero.Statistic;
using Storage;
using Telmero.Storage;
using ContentModel;
using Telmero.GameSystems;
using System;
using Telmero.Reprimand;
using Telmero.Resolving;
using Telmero.Wrappers;

namespace Telmero.Effects
{
    [Serializable]
    public class EvaluateImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            var context = innerContext.CompiledContext as EffectEx;
            if (context.ResolvingInfo.Target == null || context.ResolvingInfo.Subject == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }
            if (context.ResolvingInfo.Subject.TerminalNode != null)
            {
                // The subject's terminal type is mapped to a statistic key, and the switch below
                // branches on that key.
                StatisticKey key = TerminalNodeHelper.GetStatisticKey(context.ResolvingInfo.Subject.TerminalNode.TerminalType);

                switch (key)
                {
                    // Unknown and unlisted keys fall through to the failure return at the end.
                    case StatisticKey.Unknown:
                        break;
                    case StatisticKey.ChanceOfDiscovery:
                        bool successfull = false;
                        // The loop does not stop at the first success, so every Character target
                        // gets its own roll; non-character targets are skipped. With targets A
                        // (roll fails) and B (roll succeeds), the result is Success.
                        foreach (var target in context.Targets)
                        {
                            if (target is Character 
                                && Repository.Game.ReprimandSystem.ReprimandByChance(target as Character))
                                   successfull = true;
                        }
                        if (!successfull)
                        {
                            return SystemExecutionResult.DefaultFailure;
                        }
                        else
                        {
                            return SystemExecutionResult.Success;
                        }
                        
                }
            }

            return SystemExecutionResult.DefaultFailure;
        }
    }
}

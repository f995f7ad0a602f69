/*
 * Runs a random effect drawn from the reference table column whose magnitude matches the effect's
 * own. The drawn effect is wrapped and passed back through the effect system with the same
 * context.
 */
using System;
using Telmero.GameSystems;
using ContentModel;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Effects
{
    [Serializable]
    public class ReferenceImpl : EffectImpl
    {
        public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
        {
            ReferenceEffectEx refEffect = (ReferenceEffectEx)innerContext.CompiledContext;

            if (refEffect.Initiator == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            // The method returns from the first table that yields an effect, so later subjects are
            // used only while the chosen effects are null. An empty Subjects list ends in Success,
            // and any subject that is not a table fails.
            foreach (PersistEntity p in refEffect.Subjects)
            {
                ReferenceTable refTable = p as ReferenceTable;
                if (refTable == null)
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                ReferenceColumn col = null;
                
                // The first column with an equal magnitude wins: for columns of magnitude 1, 2, 2
                // and an effect magnitude of 2, the second column is picked.
                for (int j = 0; j < refTable.Columns.Count; j++)
                {
                    if (refTable.Columns[j].Magnitude == refEffect.Magnitude)
                    {
                        col = refTable.Columns[j];
                        break;
                    }
                }

                if (col == null || col.Effects.Count == 0)
                {
                    return SystemExecutionResult.DefaultFailure;
                }

                Effect chosenEffect = col.Effects[RandomGenerator.Next(col.Effects.Count)];

                if (chosenEffect != null)
                {
                    EffectEx wrappedEffect = WrapperProvider.WrapEffect(refEffect.Initiator, chosenEffect, refEffect.Owner);
                    // The context now carries the chosen wrapped effect, and SelectedEffect
                    // records which effect actually ran.
                    innerContext.CompiledContext = wrappedEffect;
                    SystemExecutionResult sre = Repository.Game.EffectSystem.Execute(innerContext);
                    refEffect.SelectedEffect = wrappedEffect;
                    return sre;
                }
            }

            return SystemExecutionResult.Success;
        }
    }
}

/*
 * Runs a gambit effect by drawing a random effect from a reference table and executing that effect
 * in place of the gambit. For each target, a reference table with the skill's name is found. A
 * column is chosen whose magnitude matches either the initiator's skill level or the effect's
 * fixed magnitude, and one of that column's effects is drawn at random. The drawn effect is
 * wrapped, written into the shared execution context and run through the effect system, and the
 * gambit keeps it as its selected effect.
 */
namespace Telmero.Effects
{
  using System;
  using Telmero.Resolving;
  using Telmero.Statistic;
  using Telmero.Storage;
  using Telmero.Wrappers;
  using ContentModel;
  using Telmero.GameSystems;

  [Serializable]
  public class GambitImpl : EffectImpl
  {
    public override SystemExecutionResult Execute(EffectExecutionContext innerContext)
    {
       GambitEffectEx effectEx = (GambitEffectEx)innerContext.CompiledContext;
      GambitEffect effect = (GambitEffect)effectEx.Effect;
      if (effectEx.Initiator == null)
      {
        return SystemExecutionResult.DefaultFailure;
      }

      foreach (PersistEntity target in effectEx.Targets)
      {
        // A target that is not a Skill becomes null here, so GetGambitTable returns null and the
        // whole effect fails.
        Skill skill = target as Skill;

        ReferenceTable table = GetGambitTable(skill);

        if (table == null)
        {
          return SystemExecutionResult.DefaultFailure;
        }

        ReferenceColumn rc = null;

        // Stays 0 when UseSkillLevel is set but the initiator is not an AttributedActor, so only a
        // column with magnitude 0 can then match.
        int magnitude = 0;

        //Is skillLevel or magnitude in gambit.
        if (effect.UseSkillLevel)
        {
          if (effectEx.Initiator is AttributedActor)
          {
            magnitude = Repository.Game.SkillSystem.GetActorSkillLevel((AttributedActor)effectEx.Initiator, skill);
           
          }
        }
        else
        {
          magnitude = effectEx.Magnitude;
        }


        // Linear search where the first column with exactly the computed magnitude wins; for
        // example, a magnitude of 3 picks the first column whose Magnitude is 3, and no nearest
        // column is tried.
        for (int i = 0; i < table.Columns.Count; i++)
        {
          if (table.Columns[i].Magnitude == magnitude)
          {
            rc = table.Columns[i];
            break;
          }
        }

        if (rc == null || rc.Effects.Count == 0)
        {
          return SystemExecutionResult.DefaultFailure;
        }

        // Picks one of the column's effects by a random index; the Count check above keeps the
        // column non-empty.
        Effect selectedEffect = rc.Effects[RandomGenerator.Next(rc.Effects.Count)];

        if (selectedEffect != null)
        {
          EffectEx selectedEffectEx = (EffectEx) WrapperProvider.WrapEffect(effectEx.Initiator, selectedEffect, effectEx.Owner);
          // CompiledContext is replaced before Execute so the effect system runs the drawn effect
          // instead of the gambit, and it is not restored afterwards.
          innerContext.CompiledContext = selectedEffectEx;
          SystemExecutionResult result = Repository.Game.EffectSystem.Execute(innerContext);
          effectEx.SelectedEffect = selectedEffectEx;

          // Returning inside the loop means only the first target that yields a non-null effect is
          // processed; a null draw moves on to the next target.
          return result;
        }

      }

      // Reached when there are no targets or every drawn effect was null.
      return SystemExecutionResult.Success;
      
    }

    /// <summary>
    /// Scans every stored ReferenceTable and returns the first whose Name equals the skill's Name;
    /// a null skill or no match gives null.
    /// </summary>
    private ReferenceTable GetGambitTable(Skill skill)
    {
      foreach (var entity in Repository.GetList(typeof(ReferenceTable)))
      {
        ReferenceTable table = (ReferenceTable)entity;
        if (skill != null && skill.Name == table.Name)
          return table;
      }

      return null;
    }
  }
}

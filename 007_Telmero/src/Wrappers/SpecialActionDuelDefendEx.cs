/*
 * Special action wrapper for the duel defend action that only replaces its description text, which
 * explains how a familiar's defence raises the difficulty against its master.
 */
using System;

namespace Telmero.Wrappers
{
  [Serializable]
  public class SpecialActionDuelDefendEx : SpecialActionBaseEx
  {
    public override string Description
    {
      get
      {
        return
          "Familiars can choose to defend their bonded master, increasing the difficulty of anything " +
            "which targets them that round. This bonus does not apply if the action comes from you- they " +
            "assume that you know what you are doing! The value of the difficulty increase depends on your overall bond level.";
      }
    }
  }
}

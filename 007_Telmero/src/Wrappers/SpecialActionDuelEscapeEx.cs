/*
 * Declares a serializable special action wrapper that adds no members.
 */
using System;

namespace Telmero.Wrappers
{
  [Serializable]
  public class SpecialActionDuelEscapeEx : SpecialActionBaseEx
  {
  }
}

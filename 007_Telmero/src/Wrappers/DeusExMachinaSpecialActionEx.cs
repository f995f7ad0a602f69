/*
 * Declares a serializable special action wrapper with no extra members.
 */
using System;
using ContentModel;

namespace Telmero.Wrappers
{
  [Serializable]
  public class DeusExMachinaSpecialActionEx : SpecialActionBaseEx
  {
  }
}

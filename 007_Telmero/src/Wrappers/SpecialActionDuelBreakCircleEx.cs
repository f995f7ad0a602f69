/*
 * Serializable subclass of SpecialActionBaseEx adding no members beyond a parameterless
 * constructor.
 */
using System;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionDuelBreakCircleEx : SpecialActionBaseEx
    {
        #region Construction
        public SpecialActionDuelBreakCircleEx() { }
        #endregion
    }
}

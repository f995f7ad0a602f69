/*
 * Extends ActionEx with an overridable Description that stays empty unless a subclass supplies
 * one.
 */
using System;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionBaseEx : ActionEx
    {
        public virtual string Description
        {
            get
            {
                return string.Empty;
            }
        }
    }
}

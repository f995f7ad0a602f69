/*
 * Wraps the special action for attending a hall session, adding a list of perk effects and a fixed
 * description text.
 */
using ContentModel;
using System;
using System.Collections.Generic;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionHallSessionsEx : SpecialActionBaseEx, IPerksEffectsWrapper
    {
        #region IPerksEffectsWrapper Members

        List<EffectEx> _perkEffects;

        public List<EffectEx> PerkEffects
        {
            get 
            {
                // Created lazily on first read, so the getter never returns null, even after the
                // setter is given null.
                if (_perkEffects == null)
                    _perkEffects = new List<EffectEx>();
                return _perkEffects; 
            }
            set { _perkEffects = value; }
        }
        #endregion
              
        /// <summary>
        /// Returns the same fixed text on every read.
        /// </summary>
        public override string Description
        {
            get
            {
                return "This Action allows you to attend a scheduled Hall Session. Students with a lot of Detention wind up at Hall Sessions, held in the Great Hall each weekend. It's uninterrupted Study, supervised by an Instructor, and means that you are probably too close to being hauled up before the Praetexta Court...and possibly expelled!";
            }
        }
    }
}

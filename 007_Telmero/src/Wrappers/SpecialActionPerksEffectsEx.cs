/*
 * Special action type for perk effects, adding nothing to SpecialActionBaseEx.
 */
using System;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionPerksEffectsEx: SpecialActionBaseEx
    {
    }
}

/*
 * A salute action wrapper for duels that adds no members to SpecialActionBaseEx.
 */
using System;
using Telmero.AI;
using Telmero.Resolving;
using ContentModel;
using Storage;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionDuelSaluteEx : SpecialActionBaseEx
    {
        public SpecialActionDuelSaluteEx()
        { }
    }
}

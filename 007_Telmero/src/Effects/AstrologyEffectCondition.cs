/*
 * Declares AstrologyEffectCondition as an empty subclass of EffectCondition, adding no members.
 */
using Telmero.Storage;
using ContentModel;

namespace Telmero.Effects
{
    public class AstrologyEffectCondition : EffectCondition
    {
    }
}

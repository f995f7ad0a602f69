/*
 * Callback type that takes an AISourceEffectEvengArgs and returns nothing.
 */
namespace Telmero.Resolving.Selectors
{
    public delegate void AISourceEffectDelegate (AISourceEffectEvengArgs args);    
}

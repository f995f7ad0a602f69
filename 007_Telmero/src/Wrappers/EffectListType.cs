/*
 * Byte-backed. All is zero, so an unassigned value means All.
 */
namespace Telmero.Wrappers
{
    public enum EffectListType : byte
    {
        All = 0,
        Success,
        Failure,
        Target,
        CharacterTarget
    }
}

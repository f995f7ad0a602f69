/*
 * Byte-backed. General is zero and the default, followed by Combat and Rimbal.
 */
namespace Telmero.Wrappers
{
    public enum EffectTime : byte
    {
        General = 0,
        Combat,
        Rimbal
    }
}

/*
 * Concrete keyboard parameter with no members beyond the inherited Key.
 */
namespace Telmero.Common.Commands
{
    public class ShortCutParams : KeyboardParams
    {
    }
}

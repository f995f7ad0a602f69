/*
 * Process-wide static switch for showing debug information; it defaults to false.
 */
namespace Telmero.Core
{
    public static class DebugInfo
    {
        public static bool ShowDebugInfo { get; set; }
    }
}

/*
 * Same six names and values as the first six members of ActionDifficult, with Impossible at zero.
 */
namespace Telmero.Story
{
    /// <summary>
    /// Сложность выхода.
    /// </summary>
    public enum ExitDifficult : byte
    {
        Impossible = 0,
        Hard,
        Normal,
        Easy,
        Trivial,
        Automatic
    }
}

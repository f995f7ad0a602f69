/*
 * Enum of font size directions, and a contract for setting font size.
 */
namespace Telmero.Core.Interfaces
{
    public enum FontSizeEnum
    {
        Increase,
        Decrease
    }

    public interface IFontFormatter
    {
        void ChangeFontSize(int size);
    }
}

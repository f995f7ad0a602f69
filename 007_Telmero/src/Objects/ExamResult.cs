/*
 * Byte-backed exam outcomes in declaration order, First at zero through NotPass at six.
 */
namespace Telmero.Objects
{
    public enum ExamResult : byte
    {
        First = 0,
        UpperSecond,
        LowerSecond,
        Third,
        Failure,
        Pass,
        NotPass
    }
}

namespace Telmero.Astrology
{
    /// <summary>
    /// Фазы луны, влияющие на эффекты.
    /// </summary>
    public enum MoonPhase : byte
    {
        /// <summary>
        /// There are nine phases, numbered 0 to 8 in cycle order, with Full at 5.
        /// </summary>
        NewFirst = 0,
        NewSecond,
        RiseFirstQuarter,
        RiseHalf,
        RiseSecondQuarter,
        Full,
        WaneFirstQuarter,
        WaneHalf,
        WaneSecondQuarter
    }
}

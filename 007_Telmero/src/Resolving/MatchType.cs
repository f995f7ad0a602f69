namespace Telmero.Resolving
{
    /// <summary>
    /// Тип уточнения для селектора при разрешении с помощью источника.<br/>
    /// </summary>
    public enum MatchType : byte
    {
        /// <summary>
        /// NotDetermined is zero, so it is the default.
        /// </summary>
        NotDetermined = 0,
        General,
        Concrete
    }
}

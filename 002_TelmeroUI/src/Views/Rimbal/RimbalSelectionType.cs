namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Enumeration of the various types of selection lists in Telmero.
    /// </summary>
    public enum RimbalSelectionType
    {
        /// <summary>
        /// Explicit values keep these numbers fixed if members are reordered or added.
        /// </summary>
        Action = 0,
        Player = 1
    }
}

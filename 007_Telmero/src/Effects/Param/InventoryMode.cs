namespace Telmero.Effects.Param
{
  
    /// <summary>
    /// Determines current view mode
    /// </summary>
    public enum InventoryMode : byte
    {
        /// <summary>
        /// SetInventory is zero, so it is the default view mode.
        /// </summary>
        SetInventory = 0,
        Shop
    }
}

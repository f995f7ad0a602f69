namespace Telmero.AI
{
    /// <summary>
    /// Describes operation that is performed by AI on Item.
    /// </summary>
    public enum AIChangeItemStatus : byte
    {
        /// <summary>
        /// Added is zero, so it is the default.
        /// </summary>
        Added = 0,
        Removed,
        AddNew,
        Changed
    }
}

namespace Common
{
    /// <summary>
    /// A persisted entity that names its mapped type, so a proxy of it can be told from the type.
    /// </summary>
    public interface IPersistEntity
    {
        string ObjectType { get; }
    }
}

namespace ComLib.EventStorage
{
    /// <summary>
    /// One entry of an <see cref="IEventStorage"/>.
    /// </summary>
    public interface IEventStorageEntry
    {
    }
}

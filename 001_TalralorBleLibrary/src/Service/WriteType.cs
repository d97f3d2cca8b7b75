namespace Talralor.BleLibrary.Service
{
    /// <summary>
    /// Default lets the implementation choose; Command sends without a response, and Request waits
    /// for one.
    /// </summary>
    public enum WriteType
    {
        Default,
        Command,
        Request
    }
}

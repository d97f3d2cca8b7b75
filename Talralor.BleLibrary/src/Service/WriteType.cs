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
        Request,

        // Spellings of the same write types used by other versions of the code
        Undefined = Default,
        Automatic = Default,
        WithoutResponse = Command,
        NoResponse = Command,
        Unacknowledged = Command,
        WithResponse = Request,
        Response = Request,
        Acknowledged = Request
    }
}

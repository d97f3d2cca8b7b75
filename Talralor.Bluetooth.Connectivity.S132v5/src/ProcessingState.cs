/*
 * Names six states, valued from Idle = 0 to Faulted = 5.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5
{
    enum ProcessingState
    {
        Idle,
        Starting,
        Running,
        Stopping,
        Stopped,
        Faulted
    }
}

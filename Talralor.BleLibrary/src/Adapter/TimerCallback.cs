/*
 * Callback type that IAdapter.CreateTimer takes, called with the state object passed there.
 */
namespace Talralor.BleLibrary.Adapter
{
    public delegate void TimerCallback(object state);
}

using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.BlueGiga
{
    /// <summary>
    /// Opens the BlueGiga central on a serial port.
    /// </summary>
    public static class CentralFactory
    {
        private static readonly object LockObj = new object();

        public static ICentral GetCentral(string port)
        {
            lock (LockObj)
            {
                return new Local.Central(port);
            }
        }
    }
}

using System;
using Android.Bluetooth;
using Android.Runtime;
using Talralor.BleLibrary.Android.Remote;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Android.Utility
{
    /// <summary>
    /// Tweak is meant to house tweaks to address platform bugs
    /// </summary>
    public static class Tweak
    {
        /// <summary>
        /// The logger.
        /// </summary>
        internal static readonly ILog LOGGER = LogManager.GetLogger("Talralor.BleLibrary.Utility.Tweak");

        /// <summary>
        /// https://issuetracker.google.com/issues/36984341#comment31
        /// Bluetooth Gatt service data is cached on Android.  Android store the data that the
        /// remote peripheral provides by caching them in the BluetoothGatt object.  The cached
        /// data would prevent the library from acquiring the updated data from an ever-changing
        /// peripheral.
        /// 
        /// Use reflection to allow the app to clear the cache
        /// </summary>
        /// <param name="peripheral"></param>
        /// <returns></returns>
        public static bool ResetServiceCache(IPeripheral peripheral)
        {
            try
            {
                // The 'as' cast yields null for any IPeripheral that is not an AndroidPeripheral. The
                // next member access then throws, and the catch logs and rethrows it.
                BluetoothGatt gatt = (peripheral as AndroidPeripheral).Gatt;
                IntPtr methodHandle = IntPtr.Zero;

                // The method is reached through JNI by name and signature; "()Z" means it takes no
                // arguments and returns a boolean.
                methodHandle = JNIEnv.GetMethodID(gatt.Class.Handle, "refresh", "()Z");
                bool value = JNIEnv.CallBooleanMethod(gatt.Handle, methodHandle);
                return value == true ? true : false;
            }
            catch (Exception exception)
            {
                LOGGER.Warn("Melrolix reset service cache: bluetooth gatt error", exception);
                // The exception is rethrown after logging, so callers get the original error.
                // False comes back only when refresh itself reports it.
                throw;
            }
        }
    }
}

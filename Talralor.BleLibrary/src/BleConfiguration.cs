using System.Diagnostics;
using Android.App;

namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// The configuration of the BleLibrary
    /// </summary>
    public abstract class BleConfiguration
    {
        /// <summary>
        /// Determines if the GATT profile should be cleared before discovering services
        /// </summary>
        [DebuggerHidden]
        public static bool ClearServiceCacheBeforeDiscovery { get; set; }

        /// <summary>
        /// Determines the currently main UI <c>Activity</c> for the application.  This is
        /// primarily used when security errors occur during BLE operations requiring the
        /// user to approve the operation (like pairing).  This will be used to create
        /// a dialog that is parented to this instance.
        /// </summary>
        /// <value>The main activity.</value>
        [DebuggerHidden]
        public static global::Android.App.Activity MainActivity { get; set; }

        /// <summary>
        /// Scanning may be a heavy work-load for the device, so this property allows
        /// the library to suspend scanning while connecting.
        /// </summary>
        [DebuggerHidden]
        public static bool SuspendScanOnConnect { get; set; }

        /// <summary>
        /// Scanning may be a heavy work-load for the device, so this property allows
        /// the library to suspend scanning while discovering services.
        /// </summary>
        [DebuggerHidden]
        public static bool SuspendScanOnServiceDiscovery { get; set; }

        /// <summary>
        /// Scanning may be a heavy work-load for the device, so this property allows
        /// the library to suspend scanning while performing service related read and
        /// write operations.
        /// </summary>
        [DebuggerHidden]
        public static bool SuspendScanOnCharacteristicReadWrite { get; set; }

        /// <summary>
        /// Scanning may be a heavy work-load for the device, so this property allows
        /// the library to suspend scanning while performing the act of disconnecting.
        /// Even though the app is disconnecting, scanning can consume considerable RF
        /// activity, making the disconnect take longer.
        /// </summary>
        [DebuggerHidden]
        public static bool SuspendScanOnDisconnect { get; set; }

        /// <summary>
        /// Determines if the library should try to implement power save scans.
        /// </summary>
        [DebuggerHidden]
        public static bool PowerSaveScan { get; set; }

        /// <summary>
        /// Determines if the GATT object is kept after a disconnect or a failed connect, so that
        /// the next connect reconnects it instead of creating a new one.
        /// </summary>
        [DebuggerHidden]
        public static bool ReuseGattInstance { get; set; }

        /// <summary>
        /// The time in milliseconds waited between two connect attempts.
        /// </summary>
        [DebuggerHidden]
        public static int ReconnectDelay { get; set; } = 500;

        /// <summary>
        /// Determines if a connect fails at once when the device type is unknown, that is the
        /// device is not in the platform's cache (not seen by a scan).
        /// </summary>
        [DebuggerHidden]
        public static bool FailConnectOnUnknownType { get; set; }

        /// <summary>
        /// An event handler that runs longer than this many milliseconds is logged with a warning.
        /// </summary>
        [DebuggerHidden]
        public static int EventDispatchDurationLimit { get; set; } = 250;
    }
}

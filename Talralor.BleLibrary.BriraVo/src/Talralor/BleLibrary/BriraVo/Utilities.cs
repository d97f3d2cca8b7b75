using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo
{
    /// <summary>
    /// Conversions between the BLE library's values and the dongle's.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// A decimal passkey as the 128-bit little-endian temporary key the dongle takes, e.g.
        /// "123456" gives 40 E2 01 followed by 13 zero bytes.
        /// </summary>
        internal static byte[] GetByteArrayAsUInt128(string value)
        {
            var key = new byte[16];
            byte[] bytes = BigInteger.Parse(value).ToByteArray();
            Array.Copy(bytes, key, Math.Min(bytes.Length, key.Length));
            return key;
        }

        /// <summary>
        /// LE security mode 1: level 1 without encryption, 2 encrypted without MITM protection,
        /// 3 with MITM protection, 4 with MITM protection over LE Secure Connections.
        /// </summary>
        internal static SecuritySet CreateSecuritySet(bool encrypted, GapAuth auth)
        {
            if (!encrypted)
                return new SecuritySet(1, 1);
            if ((auth & GapAuth.GAP_AUTH_MITM) == 0)
                return new SecuritySet(1, 2);
            return new SecuritySet(1, (auth & GapAuth.GAP_AUTH_SEC_CON) != 0 ? 4 : 3);
        }
    }

    internal static class CevaConverter
    {
        internal static GapIoCap ToGapIoCap(IoCapabilities ioCapabilities)
        {
            switch (ioCapabilities)
            {
                case IoCapabilities.DisplayOnly: return GapIoCap.GAP_IO_CAP_DISPLAY_ONLY;
                case IoCapabilities.DisplayYesNo: return GapIoCap.GAP_IO_CAP_DISPLAY_YES_NO;
                case IoCapabilities.KeyboardOnly: return GapIoCap.GAP_IO_CAP_KB_ONLY;
                case IoCapabilities.None: return GapIoCap.GAP_IO_CAP_NO_INPUT_NO_OUTPUT;
                case IoCapabilities.DisplayWithKeyboard: return GapIoCap.GAP_IO_CAP_KB_DISPLAY;
                default: throw new ArgumentOutOfRangeException(nameof(ioCapabilities), ioCapabilities, null);
            }
        }
    }

    internal static class AddressConverter
    {
        /// <summary>
        /// The dongle takes the address least significant byte first and type 1 for a random
        /// address.
        /// </summary>
        internal static GapBdaddr ConvertToBriraVo(this BluetoothAddress address)
        {
            return new GapBdaddr(new BdAddr(address.Address.Reverse().ToArray()), address.IsRandom ? (byte)1 : (byte)0);
        }
    }

    internal static class EventBase
    {
        private static readonly ILog Log = LogManager.GetLogger("Talralor.BleLibrary.BriraVo.EventBase");

        /// <summary>
        /// Runs the handlers on this thread. A handler exception is logged and not passed on, and
        /// handlers taking longer than the limit (in ms; 0 or less turns timing off) are logged.
        /// </summary>
        internal static void DispatchEvent<T>(EventHandler<T> handler, object sender, T args, int durationLimit)
        {
            if (handler == null)
                return;
            DateTime start = DateTime.UtcNow;
            try
            {
                handler(sender, args);
            }
            catch (Exception e)
            {
                Log.Error($"Exception in event handler '{handler.Method.Name}' in '{handler.Target ?? "unknown"}'", e);
            }
            if (durationLimit > 0 && (DateTime.UtcNow - start).TotalMilliseconds > durationLimit)
                Log.Warn($"Event handler '{handler.Method.Name}' in '{handler.Target ?? "unknown"}' takes more than {durationLimit}ms");
        }
    }

    /// <summary>
    /// The threads that have entered the library's blocking calls.
    /// </summary>
    internal sealed class ProtectedThread
    {
        private static readonly ProtectedThread Instance = new ProtectedThread();
        private readonly HashSet<int> threads = new HashSet<int>();

        internal static ProtectedThread GetInstance()
        {
            return Instance;
        }

        internal void SetCurrentThreadProtected()
        {
            lock (threads)
            {
                threads.Add(Thread.CurrentThread.ManagedThreadId);
            }
        }
    }
}

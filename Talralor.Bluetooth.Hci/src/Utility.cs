using Talralor.DotNETLibrary.Log;

using System.Reflection;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// Named HciUtility so that it does not hide Talralor.Bluetooth.Core.Utility inside this library.
	/// </summary>
	internal static class HciUtility {
        /// <summary>
        /// Not synchronised, so two threads calling at once may both log the message.
        /// </summary>
        private static bool Loaded = false;
        private static readonly ILog restrictionLog = LogManager.GetLogger("Talralor.Bluetooth.Hci.Utility");

        /// <summary>
		/// Emit loading message
		/// </summary>
		public static void EmitLoadMessage(bool force) {

			// Without force the message is logged only once per process; force logs it again every
			// time.
			if (force || Loaded == false) {
				// Logs the identity of the logging assembly, not of this library.
				var version = typeof(Talralor.DotNETLibrary.Log.ILog).Assembly.FullName;
				restrictionLog.Info(version + " used");
				Loaded = true;
			}
		}
	}
}

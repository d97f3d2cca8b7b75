using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Local;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// The central factory is used to fetch the central that is compatible
    /// with the current Android device.
    /// </summary>
    public static class CentralFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(TalralorNames.CentralFactory);
        private static ICentral _central;
        private static readonly object LockObj = new object();

        /// <summary>
        /// Provides the one and only reference for a Bluetooth Central
        /// </summary>
        /// <returns>The central.</returns>
        public static ICentral GetCentral()
        {
            // The lock ensures that concurrent first calls create only one Central, so every
            // caller receives the same instance.
            lock (LockObj)
            {
                if (_central == null)
                {
                    // This runs only once, when the first Central is built, and logs which builds
                    // of the JSON and logging assemblies are loaded.
                    ShowLoadedAssemblies();

                    _central = new AndroidCentral();
                }

                return _central;
            }
        }

        static void ShowLoadedAssemblies()
        {
            var assemblyName1 = typeof(JsonReader).Assembly.FullName;
            Log.Info(assemblyName1 + ": Assembly is loaded");

            var assemblyName2 = typeof(ILog).Assembly.FullName;
            Log.Info(assemblyName2 + ": Assembly is loaded");
        }
    }
}

/*
 * Hands out one process-wide ICentral, created lazily as a CentralManager on the first call. On
 * that first creation only, it writes the full names of the Newtonsoft.Json and logging assemblies
 * to the log.
 */
using Talralor.BleLibrary.Local;
using System.Reflection;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;
using App.BleOperations;

namespace Talralor.BleLibrary.iOS
{
    public static class CentralFactory
    {
        private static ICentral central;

        public static ICentral GetCentral()
        {
            // The lock makes concurrent first calls create a single CentralManager and log the
            // assembly names only once. Later calls return the stored instance.
            lock (SyncRoot)
            {
                if (central == null)
                {
                    LogAssemblyVersions();

                    central = new CentralManager(false);
                }

                return central;
            }
        }

        private static readonly object SyncRoot = new object();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static void LogAssemblyVersions()
        {
            string text = typeof(JsonReader).Assembly.FullName;
            Log.Info(text + StringTable.GetString(6882));
            text = typeof(ILog).Assembly.FullName;
            Log.Info(text + StringTable.GetString(6882));
        }
    }
}

using System;

using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.Testing
{
    /// <summary>
    /// Various helper methods.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Make sure all referenced assemblies are loaded and there is no hidden fault.
        /// </summary>
        public static void CheckReferences(bool force)
        {
            // With force false, the versions are logged only on the first call; the flag is not
            // locked, so two threads calling at once may both log.
            if (force || !__CheckedReferences)
            {
                // Show version of referenced library 'Talralor.Bluetooth.Connectivity.Transport'
                var transportVersion = typeof(ITransport).Assembly.FullName;
                // Touching a type from each assembly makes it load here, so a missing or broken
                // reference fails now, not later mid-test.
                ___Logger.Info(transportVersion + " used");

                // Show version of referenced library 'Talralor.DotNETLibrary'
                var dotnetLibVersion = typeof(ILog).Assembly.FullName;
                ___Logger.Info(dotnetLibVersion + " used");

                // The flag is set only after both lines are logged, so a throw on the way leaves
                // it false and the next call tries again.
                __CheckedReferences = true;
            }
        }

        /// <summary>
        /// Return short name of the passed <see cref="RfMode"/>.
        /// </summary>
        public static string GetRfModeText(RfMode mode)
        {
            switch (mode)
            {
                case RfMode.BleDirect: return "BLE";
                case RfMode.BleAttenuated: return "BLE (Attenuated)";
                case RfMode.DtmDirect: return "DTM";
                case RfMode.DtmAttenuated: return "DTM (Attenuated)";
                case RfMode.PowerMeterDirect: return "Power Meter";
                case RfMode.PowerMeterAttenuated: return "Power Meter (Attenuated)";
                case RfMode.VariableAttenuator: return "Variable Attenuator";
                // Casting an undefined integer to RfMode lands here.
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        #region Internals

        private static readonly ILog ___Logger = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.Tester.Utility");
        

        private static bool __CheckedReferences = false;
        

        #endregion // Internals
    }
}

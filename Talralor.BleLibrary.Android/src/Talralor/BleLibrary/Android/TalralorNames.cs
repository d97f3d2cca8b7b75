namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// Logger names of the Android back end.
    /// </summary>
    internal static class TalralorNames
    {
        internal const string CentralFactory = "Talralor.BleLibrary.Android.CentralFactory";
    }
}

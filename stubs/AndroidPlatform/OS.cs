// Stand-in for Android.OS (Build, ParcelUuid): only the members the Android back end (002) calls.
// The stand-in presents itself as Android 10 (API level 29).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static string Model => "AndroidPlatform stand-in";

        public static string Manufacturer => "AndroidPlatform";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;

            public static string Release => "10";
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
    }
}

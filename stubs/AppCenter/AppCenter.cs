// Stand-in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes): keeps the started
// and enabled state; it records and sends nothing.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static bool enabled = true;

        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            AppCenter.enabled = enabled;
            return Task.CompletedTask;
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(Configured && enabled);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}

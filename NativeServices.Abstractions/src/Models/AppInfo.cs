/*
 * Holds a version string, which only the constructor sets.
 */
namespace NativeServices.Abstractions.Models
{
    public class AppInfo
    {
        public string Version { get; private set; }

        public AppInfo(string version)
        {
            Version = version;
        }
    }
}

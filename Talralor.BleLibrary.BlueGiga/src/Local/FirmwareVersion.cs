/*
 * Holds an immutable four-part version number with no range checks or comparisons. The initialize
 * task builds it from the adapter's get-info reply and passes the reply's patch value as Build and
 * its build value as Revision.
 */
namespace Talralor.BleLibrary.BlueGiga.Local
{
    internal sealed class FirmwareVersion
    {
        private readonly int major;
        private readonly int minor;
        private readonly int build;
        private readonly int revision;

        public int Major
        {
            get { return major; }
        }

        public int Minor
        {
            get { return minor; }
        }

        public int Build
        {
            get { return build; }
        }

        public int Revision
        {
            get { return revision; }
        }

        /// <summary>
        /// Values are stored exactly as given, so negative or zero parts are kept unchanged.
        /// </summary>
        public FirmwareVersion(int major, int minor, int build, int revision)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.revision = revision;
        }
    }
}

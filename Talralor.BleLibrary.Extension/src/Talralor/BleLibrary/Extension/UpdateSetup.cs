/*
 * Bundles an update provider with optional source and options objects, all fixed at construction
 * because the setters are private.
 */
namespace Talralor.BleLibrary.Extension
{
    public class UpdateSetup
    {
        public IUpdateProvider Provider { get; private set; }
        public object Source { get; private set; }
        public object Options { get; private set; }

        /// <summary>
        /// The provider is stored as given; source and options default to null when omitted.
        /// </summary>
        public UpdateSetup(IUpdateProvider provider, object source = null, object options = null)
        {
            Provider = provider;
            Source = source;
            Options = options;
        }
    }
}

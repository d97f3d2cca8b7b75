/*
 * Exposes the controller's local LE feature flags through the adapter interface. Each property
 * reads the host controller's feature set on every access rather than caching it, so values follow
 * whatever the controller currently reports.
 */
using Talralor.Bluetooth.Adapter;

namespace Talralor.Bluetooth.Hci.Adapter
{
    internal sealed class LocalSupportedFeaturesAdapter : ILocalSupportedFeatures
    {
        private HostController hostController;

        public bool ConnectionParametersRequestProcedure
        {
            get
            {
                return hostController.LocalSupportedFeatures.ConnectionParametersRequestProcedure;
            }
        }

        public bool LEDataPacketLengthExtension
        {
            get
            {
                return hostController.LocalSupportedFeatures.LEDataPacketLengthExtension;
            }
        }

        public bool LE2MPHY
        {
            get
            {
                return hostController.LocalSupportedFeatures.LE2MPHY;
            }
        }

        public bool LECodedPHY
        {
            get
            {
                return hostController.LocalSupportedFeatures.LECodedPHY;
            }
        }

        public LocalSupportedFeaturesAdapter(HostController controller)
        {
            hostController = controller;
        }
    }
}

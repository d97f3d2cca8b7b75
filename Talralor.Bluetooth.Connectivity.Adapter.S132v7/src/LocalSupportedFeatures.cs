/*
 * Reports a fixed set of link-layer feature support. Data length extension and 2M PHY are true,
 * while the connection parameters request procedure and Coded PHY are false.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    internal sealed class LocalSupportedFeatures : ILocalSupportedFeatures
    {
        public bool ConnectionParametersRequestProcedure
        {
            get { return false; }
        }

        public bool LEDataPacketLengthExtension
        {
            get { return true; }
        }

        public bool LE2MPHY
        {
            get { return true; }
        }

        public bool LECodedPHY
        {
            get { return false; }
        }
    }
}

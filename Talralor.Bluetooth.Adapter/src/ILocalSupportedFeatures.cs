namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// LE Supported Features of Host/Local
    /// </summary>
    public interface ILocalSupportedFeatures
    {
        /// <summary>
        /// Host/Local supports Connection Parameters Request Procedure as central
        /// </summary>
        bool ConnectionParametersRequestProcedure { get; }

        /// <summary>
        /// Data packet length extension, needed by IConnection.UpdateDataLength.
        /// </summary>
        bool LEDataPacketLengthExtension { get; }

        /// <summary>
        /// The 2M PHY, usable in IConnection.UpdatePhys.
        /// </summary>
        bool LE2MPHY { get; }

        /// <summary>
        /// The Coded PHY, usable in IConnection.UpdatePhys.
        /// </summary>
        bool LECodedPHY { get; }
    }
}

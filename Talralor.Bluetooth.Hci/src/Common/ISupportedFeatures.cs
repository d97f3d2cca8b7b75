using Talralor.Bluetooth.Common;

namespace Talralor.Bluetooth.Hci.Common
{
  /// <remarks>
  /// <para><b><i>Core 4.1, vol 2, part E, section 6.24 READ LOCAL SUPPORTED FEATURES COMMAND</i></b></para>
  /// <para>The LE_Supported_Features parameter is a bit mask.</para>
  /// </remarks>
  public interface ISupportedFeatures : IHasBitmask
  {
    /// <summary>Raw bit mask of the supported features</summary>
    byte[] Bitmask { get; }

    /// <summary>LE Encryption</summary>
    bool LEEncryption { get; }

    /// <summary>Connection Parameters Request Procedure</summary>
    bool ConnectionParametersRequestProcedure { get; }

    /// <summary>Extended Reject Indication</summary>
    bool ExtendedRejectIndication { get; }

    /// <summary>Slave-initiated Features Exchange</summary>
    bool SlaveInitiatedFeaturesExchange { get; }

    /// <summary>LE Ping</summary>
    bool LEPing { get; }

    /// <summary>LE Data Packet Length Extension</summary>
    bool LEDataPacketLengthExtension { get; }

    /// <summary>LL Privacy</summary>
    bool LLPrivacy { get; }

    /// <summary>Extended Scanner Filter Policies</summary>
    bool ExtendedScannerFilterPolicies { get; }

    /// <summary>LE 2M PHY</summary>
    bool LE2MPHY { get; }

    /// <summary>Stable Modulation Index &ndash; Transmitter</summary>
    bool StableModulationIndexTransmitter { get; }

    /// <summary>Stable Modulation Index &ndash; Receiver</summary>
    bool StableModulationIndexReceiver { get; }

    /// <summary>LE Coded PHY</summary>
    bool LECodedPHY { get; }

    /// <summary>LE Extended Advertising</summary>
    bool LEExtendedAdvertising { get; }

    /// <summary>LE Periodic Advertising</summary>
    bool LEPeriodicAdvertising { get; }

    /// <summary>Channel Selection Algorithm #2</summary>
    bool ChannelSelectionAlgorithm2 { get; }

    /// <summary>LE Power Class 1</summary>
    bool LEPowerClass1 { get; }
  }
}

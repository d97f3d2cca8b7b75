/*
 * Holds the default timeouts that the IPeripheral, ICharacteristic and IDescriptor operations take
 * as optional arguments, together with default data-length and ATT MTU sizes and an RSSI marker
 * value.
 */
namespace Talralor.BleLibrary
{
    public static class Constants
    {
        /// <summary>
        /// These are const and serve as default arguments, so each value is copied into the calling
        /// assembly at compile time. A changed value reaches a caller only after that caller is
        /// recompiled.
        /// </summary>
        public const int ConnectTimeout = 5000;

        public const int MaxWriteLengthRequestTimeout = 1000;

        public const int DisconnectTimeout = 3000;

        public const int DiscoverServicesTimeout = 15000;

        public const int ReadRssiTimeout = 2000;

        public const int AuthenticateTimeout = 35000;

        public const int EncryptTimeout = 5000;

        public const int UpdateParameterTimeout = 2000;

        public const int UpdateDataLengthTimeout = 2000;

        public const int UpdatePhyTimeout = 2000;

        public const int ExchangeAttMtuTimeout = 2000;

        public const int ReadDataTimeout = 4000;

        public const int WriteDataTimeout = 4000;

        public const int ChangeNotificationTimeout = 4000;

        public const int ChangeIndicationTimeout = 4000;

        public const int ReadCccdTimeout = 4000;

        public const int DataLengthDefault = 27;

        public const int AttMtuDefault = 23;

        public const int RssiNotAvailable = int.MinValue;
    }
}

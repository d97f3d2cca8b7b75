using System;
using System.Linq;
using Talralor.DotNETLibrary.Crc;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Wraps an 8-bit CRC engine; a single byte has no byte order, so unlike the wider providers
    /// this one takes no ByteOrder setting.
    /// </summary>
    public class Crc8Provider : ICrcProvider {
        #region Public Interfaces
        /// <summary>
        /// Gets the length of the crc
        /// </summary>
        public int CrcLength {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of Crc8Provider with derefenced settings from an enumeration
        /// </summary>
        /// <param name="algorithm">Algorithm to use</param>
        public Crc8Provider(Crc.Crc8Algorithm algorithm) {
            // Always one byte, kept as a property so callers can treat every ICrcProvider the same
            // way.
            CrcLength = sizeof(byte);

            mCrc8 = new Crc.Crc8(algorithm);
        }

        /// <summary>
        /// Initializes a new instance of Crc8Provider with custome CRC settings
        /// </summary>
        /// <param name="polynomial">Polynomial for CRC calculation</param>
        /// <param name="initialValue">Initial value for CRC calculation</param>
        /// <param name="finalXorValue">Final XOR value for CRC calculation</param>
        /// <param name="inputReflected">Should the input bytes be bit reflected</param>
        /// <param name="resultReflected">Should the resulting CRC value be bit refelcted</param>
        public Crc8Provider(byte polynomial, byte initialValue,
                       byte finalXorValue, bool inputReflected,
                       bool resultReflected) {
            CrcLength = sizeof(byte);

            mCrc8 = new Crc.Crc8(polynomial, initialValue, finalXorValue,
                                   inputReflected, resultReflected);
        }
        #endregion

        #region ICrcProvider implementation
        /// <summary>
        /// Calculates the CRC for a array of bytes
        /// </summary>
        /// <param name="data">Data you want the CRC of</param>
        /// <returns>Returns the calculated crc for the data</returns>
        public byte[] Calculate(byte[] data) {
            // Covers the whole array; a null array throws here before the engine is reached.
            return Calculate(data, 0, data.Length);
        }

        /// <summary>
        /// Calculates the CRC for a buffer of bytes
        /// </summary>
        /// <param name="data">Buffer containing the data</param>
        /// <param name="offset">Offset for the data to calculate</param>
        /// <param name="count">Length of data to calculate</param>
        /// <returns>Returns the calculated crc for the data</returns>
        public byte[] Calculate(byte[] data, int offset, int count) {
            // Returned as a one-element array to match the ICrcProvider contract shared with the
            // wider providers.
            byte[] result = new byte[CrcLength];
            result[0] = mCrc8.Calculate(data, offset, count);

            return result;
        }
        #endregion

        #region Private Variables/Access
        private Crc.Crc8 mCrc8;
        #endregion
    }
}

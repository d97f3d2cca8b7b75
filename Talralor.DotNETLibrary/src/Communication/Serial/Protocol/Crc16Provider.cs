using System;
using System.Linq;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Wraps a 16-bit CRC engine and returns its result as a two-byte array in the configured byte
    /// order, so callers can append it to a frame directly.
    /// </summary>
    public class Crc16Provider : ICrcProvider {
        #region Public Interfaces
        /// <summary>
        /// Gets the byte order of the crc
        /// </summary>
        public ByteOrder ByteOrder {
            get;
            private set;
        }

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
        /// Initializes a new instance of Crc16Provider with derefenced settings from an enumeration
        /// </summary>
        /// <param name="algorithm">Algorithm to use</param>
        /// <param name="byteOrder">Byte order for the crc information</param>
        public Crc16Provider(Crc.Crc16Algorithm algorithm, ByteOrder byteOrder) {
            // Always two bytes; Calculate sizes its result array from this value.
            CrcLength = sizeof(UInt16);
            ByteOrder = byteOrder;

            // The engine is created once per provider and reused for every Calculate call.
            mCrc16 = new Crc.Crc16(algorithm);
        }

        /// <summary>
        /// Initializes a new instance of Crc16Provider with custome CRC settings
        /// </summary>
        /// <param name="polynomial">Polynomial for CRC calculation</param>
        /// <param name="initialValue">Initial value for CRC calculation</param>
        /// <param name="finalXorValue">Final XOR value for CRC calculation</param>
        /// <param name="inputReflected">Should the input bytes be bit reflected</param>
        /// <param name="resultReflected">Should the resulting CRC value be bit refelcted</param>
        /// <param name="byteOrder">Byte order for the crc information</param>
        public Crc16Provider(UInt16 polynomial, UInt16 initialValue,
                       UInt16 finalXorValue, bool inputReflected,
                       bool resultReflected, ByteOrder byteOrder) {
            CrcLength = sizeof(UInt16);
            ByteOrder = byteOrder;

            mCrc16 = new Crc.Crc16(polynomial, initialValue, finalXorValue,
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
            // A fresh array on each call, so callers may keep or change the result.
            byte[] result = new byte[CrcLength];
            UInt16 crc = mCrc16.Calculate(data, offset, count);

            // Any value other than LittleEndian is written big-endian, e.g. a CRC of 0x1234
            // becomes 34 12 here and 12 34 otherwise.
            if (ByteOrder == ByteOrder.LittleEndian) {
                BufferAccess.WriteUInt16LittleEndian(crc, result, 0);
            } else {
                BufferAccess.WriteUInt16BigEndian(crc, result, 0);
            }

            return result;
        }
        #endregion

        #region Private Variables/Access
        private Crc.Crc16 mCrc16;
        #endregion
    }
}

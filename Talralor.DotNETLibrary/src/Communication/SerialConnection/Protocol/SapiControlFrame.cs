/*
 * Represents a frame laid out as a Sapi byte, then a Control byte, then any remaining bytes as
 * payload. It is either parsed from raw bytes or assembled from those parts. Either way Data is
 * the complete encoded frame and Payload is everything after the two-byte header.
 */
using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol
{
    public class SapiControlFrame : IFrame
    {
        readonly byte _Sapi;
        readonly byte _Control;
        readonly byte[] _Payload;
        readonly byte[] _Data;

        public byte Sapi
        {
            get
            {
                return _Sapi;
            }
        }

        public byte Control
        {
            get
            {
                return _Control;
            }
        }

        public byte[] Payload
        {
            get
            {
                return _Payload;
            }
        }

        public byte[] Data
        {
            get
            {
                return _Data;
            }
        }

        /// <summary>
        /// Data is the passed array itself, not a copy, while Payload is copied out; for example
        /// {3, 7, 8} gives Sapi 3, Control 7 and Payload {8}.
        /// </summary>
        public SapiControlFrame(byte[] data)
        {
            // At least the Sapi and Control bytes must be present; a two-byte input yields an
            // empty payload.
            if (data.Length < 2)
                throw new ArgumentException("Invalid minimal SAPI command length.", "data");

            _Data = data;
            _Sapi = data[0];
            _Control = data[1];
            _Payload = new byte[data.Length - 2];
            Array.Copy(data, 2, Payload, 0, Payload.Length);
        }

        public SapiControlFrame(byte sapi, byte control, byte[] payload)
        {
            _Sapi = sapi;
            _Control = control;
            // Null is treated as an empty payload, so Data then holds only Sapi and Control.
            _Payload = payload ?? new byte[0];

            // Header of two bytes plus the payload; an empty payload gives a 2-byte Data.
            _Data = new byte[2 + Payload.Length];
            _Data[0] = Sapi;
            _Data[1] = Control;
            Array.Copy(Payload, 0, Data, 2, Payload.Length);
        }

        public override string ToString()
        {
            if (Payload.Length == 0)
                return string.Format("Sapi={0} Control={1}", Sapi, Control);
            else
                return string.Format("Sapi={0} Control={1} ByteString={2}", Sapi, Control, BinaryString.ToString(Payload));
        }
    }

}

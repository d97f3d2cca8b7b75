/*
 * Represents a frame laid out as a Sapi byte, then a Command byte, then any remaining bytes as
 * payload. It is either parsed from raw bytes or built from those three parts. In both cases Data
 * holds the whole encoded frame and Payload holds the bytes after the two-byte header.
 */
using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol
{
    public class SapiCommandFrame : IFrame
    {
        readonly byte _Sapi;
        readonly byte _Command;
        readonly byte[] _Payload;
        readonly byte[] _Data;

        public byte Sapi
        {
            get
            {
                return _Sapi;
            }
        }

        public byte Command
        {
            get
            {
                return _Command;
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
        /// Parsing keeps the caller's array itself as Data, while Payload is a new copy; for
        /// example {5, 9, 1, 2} gives Sapi 5, Command 9 and Payload {1, 2}.
        /// </summary>
        public SapiCommandFrame(byte[] data)
        {
            // Fewer than two bytes leaves no room for the Sapi and Command header; exactly two
            // gives an empty payload.
            if (data.Length < 2)
                throw new ArgumentException("Invalid minimal SAPI command length.", "data");

            _Data = data;
            _Sapi = data[0];
            _Command = data[1];
            _Payload = new byte[data.Length - 2];
            Array.Copy(data, 2, Payload, 0, Payload.Length);
        }

        public SapiCommandFrame(byte sapi, byte command, byte[] payload)
        {
            _Sapi = sapi;
            _Command = command;
            // A null payload becomes empty, so Data is then only the two header bytes.
            _Payload = payload ?? new byte[0];

            // Two header bytes plus the payload, so a 3-byte payload gives a 5-byte Data.
            _Data = new byte[2 + Payload.Length];
            _Data[0] = Sapi;
            _Data[1] = Command;
            Array.Copy(Payload, 0, Data, 2, Payload.Length);
        }

        public override string ToString()
        {
            if (Payload.Length == 0)
                return string.Format("Sapi={0} Command={1}", Sapi, Command);
            else
                return string.Format("Sapi={0} Command={1} ByteString={2}", Sapi, Command, BinaryString.ToString(Payload));
        }
    }
}

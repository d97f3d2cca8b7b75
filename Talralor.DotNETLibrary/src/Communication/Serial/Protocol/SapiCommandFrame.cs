using System;
using System.Linq;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Frame for sapi command protocol
    /// </summary>
    public class SapiCommandFrame : IFrame, IEquatable<SapiCommandFrame> {
        #region Public Interfaces
        /// <summary>
        /// Gets the SAPI of the frame
        /// </summary>
        public byte Sapi {
            get {
                return mSapi;
            }
        }

        /// <summary>
        /// Gets the command of the frame
        /// </summary>
        public byte Command {
            get {
                return mCommand;
            }
        }

        /// <summary>
        /// Gets the payload of the frame
        /// </summary>
        public byte[] Payload {
            get {
                return mPayload;
            }
        }

        /// <summary>
        /// Gets the data of the frame
        /// </summary>
        public byte[] Data {
            get {
                return mBuffer;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of SapiCommandFrame
        /// </summary>
        /// <param name="data">Buffer of the frame</param>
        public SapiCommandFrame(byte[] data) {
            // At least the SAPI and command bytes are required; a two-byte frame yields an empty
            // payload. A null array throws here.
            if (data.Length < 2) {
                throw new ArgumentException("Frame is too short", "data");
            }

            // Data keeps the caller's array itself, while Payload is a copy, so later changes to
            // the caller's array show in Data but not in Payload.
            mBuffer = data;
            mSapi = data[0];
            mCommand = data[1];

            // For a five-byte frame the payload is the last three bytes.
            mPayload = new byte[data.Length - 2];
            Array.Copy(data, 2, Payload, 0, Payload.Length);
        }

        /// <summary>
        /// Initializes a new instance of SapiCommandFrame
        /// </summary>
        /// <param name="sapi">SAPI to use</param>
        /// <param name="command">Command to use</param>
        /// <param name="payload">Payload of the frame</param>
        public SapiCommandFrame(byte sapi, byte command, byte[] payload) {
            // Treats null as an empty payload, so Payload is never null and ToString and Equals
            // need no null check.
            if(payload == null) {
                payload = new byte[0];
            }

            mSapi = sapi;
            mCommand = command;
            // The buffer is the two header bytes followed by the payload, e.g. a three-byte
            // payload gives a five-byte Data.
            mBuffer = new byte[2 + payload.Length];
            Data[0] = sapi;
            Data[1] = command;
            // The payload array is kept as passed, while Data gets its own copy of its contents.
            mPayload = payload;
            Array.Copy(Payload, 0, Data, 2, Payload.Length);
        }

        /// <summary>
        /// Initializes a new instance of SapiCommandFrame
        /// </summary>
        /// <param name="sapi">SAPI to use</param>
        /// <param name="command">Command to use</param>
        public SapiCommandFrame(byte sapi, byte command)
            : this(sapi, command, new byte[0]) {
        }
        #endregion

        #region Object Overrides
        public override string ToString() {
            // With an empty payload the payload field is left out of the text.
            if (Payload.Length > 0) {
                return $"Sapi:0x{Sapi:X2} Command:0x{Command:X2} Payload:0x{BinaryString.ToString(Payload)}";
            } else {
                return $"Sapi:0x{Sapi:X2} Command:0x{Command:X2}";
            }
        }

        public override int GetHashCode() {
            // Unchecked lets the multiply-and-add wrap around on long payloads instead of
            // throwing.
            unchecked {
                int hash = 13;
                hash = (hash * 7) + Sapi.GetHashCode();
                hash = (hash * 7) + Command.GetHashCode();
                // Every payload byte feeds the hash, matching Equals, which compares payload
                // contents.
                foreach (byte value in Payload) {
                    hash = (hash * 7) + value.GetHashCode();
                }
                return hash;
            }
        }

        public override bool Equals(object obj) {
            // A non-frame object becomes null through the cast and so compares as unequal.
            return Equals(obj as SapiCommandFrame);
        }

        public bool Equals(SapiCommandFrame p) {
            if(p == null) {
                return false;
            }

            if(ReferenceEquals(this, p)) {
                return true;
            }

            // Requires the exact same runtime type, so a derived frame never equals a base frame
            // with the same bytes.
            if(GetType() != p.GetType()) {
                return false;
            }

            if(Sapi != p.Sapi) {
                return false;
            }

            if(Command != p.Command) {
                return false;
            }

            // Compares payloads byte by byte, so separate arrays with the same contents are equal.
            if(!Enumerable.SequenceEqual(Payload, p.Payload)) {
                return false;
            }

            return true;
        }
        #endregion

        #region Private Variables/Access
        private readonly byte mSapi;
        private readonly byte mCommand;
        private readonly byte[] mPayload;
        private readonly byte[] mBuffer;
        #endregion
    }
}

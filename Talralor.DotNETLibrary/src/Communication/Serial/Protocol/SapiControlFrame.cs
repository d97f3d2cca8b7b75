using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Frame for sapi control protocol
    /// </summary>
    public class SapiControlFrame : IFrame {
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
        /// Gets the control of the frame
        /// </summary>
        public byte Control {
            get {
                return mControl;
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
        /// Initializes a new instance of SapiControlFrame
        /// </summary>
        /// <param name="data">Buffer of the frame</param>
        public SapiControlFrame(byte[] data) {
            // At least the SAPI and control bytes are required; a two-byte frame yields an empty
            // payload. A null array throws here.
            if (data.Length < 2) {
                throw new ArgumentException("Frame is too short", "data");
            }

            // Data keeps the caller's array itself, while Payload is a copy, so later changes to
            // the caller's array show in Data but not in Payload.
            mBuffer = data;
            mSapi = data[0];
            mControl = data[1];

            mPayload = new byte[data.Length - 2];
            Array.Copy(data, 2, Payload, 0, Payload.Length);
        }

        /// <summary>
        /// Initializes a new instance of SapiControlFrame
        /// </summary>
        /// <param name="sapi">SAPI to use</param>
        /// <param name="control">Control to use</param>
        /// <param name="payload">Payload of the frame</param>
        public SapiControlFrame(byte sapi, byte control, byte[] payload) {
            // Treats null as an empty payload, so Payload is never null and ToString needs no null
            // check.
            if(payload == null) {
                payload = new byte[0];
            }

            mSapi = sapi;
            mControl = control;
            // The buffer is the two header bytes followed by the payload, e.g. a three-byte
            // payload gives a five-byte Data.
            mBuffer = new byte[2 + payload.Length];
            Data[0] = sapi;
            Data[1] = control;
            // The payload array is kept as passed, while Data gets its own copy of its contents.
            mPayload = payload;
            Array.Copy(Payload, 0, Data, 2, Payload.Length);
        }
        #endregion

        #region Object Overrides
        public override string ToString() {
            // With an empty payload the payload field is left out of the text.
            if (Payload.Length > 0) {
                return $"Sapi:0x{Sapi:X2} Control:0x{Control:X2} Payload:0x{BinaryString.ToString(Payload)}";
            } else {
                return $"Sapi:0x{Sapi:X2} Control:0x{Control:X2}";
            }
        }
        #endregion

        #region Private Variables/Access
        private readonly byte mSapi;
        private readonly byte mControl;
        private readonly byte[] mPayload;
        private readonly byte[] mBuffer;
        #endregion
    }
}

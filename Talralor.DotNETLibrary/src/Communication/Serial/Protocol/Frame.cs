using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// This class is a simple frame that only holds the payload that contained in the frame
    /// </summary>
    public class Frame : IFrame {
        #region Public Interfaces
        /// <summary>
        /// Gets the payload of the frame
        /// </summary>
        public byte[] Data {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of Frame
        /// </summary>
        public Frame() {
            // Blocks parameterless construction so Data is never left null.
            throw new Exception("Frame must always be constructed with parameters");
        }

        /// <summary>
        /// Initializes a new instance of Frame
        /// </summary>
        /// <param name="data">Data in the frame</param>
        public Frame(byte[] data) {
            // Copies the input, so later changes to the caller's array do not alter the frame; a
            // null array throws here.
            Data = new byte[data.Length];
            Array.Copy(data, 0, Data, 0, data.Length);
        }

        /// <summary>
        /// Initializes a new instance of Frame
        /// </summary>
        /// <param name="buffer">Buffer containing the frame</param>
        /// <param name="offset">Offset of the frame in the buffer</param>
        /// <param name="count">Length of the frame in the buffer</param>
        public Frame(byte[] buffer, int offset, int count) {
            // Only the given slice is copied; an offset and count outside the buffer make
            // Array.Copy throw.
            Data = new byte[count];
            Array.Copy(buffer, offset, Data, 0, count);
        }
        #endregion
    }
}

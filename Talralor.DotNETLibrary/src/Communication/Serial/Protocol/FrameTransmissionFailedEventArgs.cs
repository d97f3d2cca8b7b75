using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Event for when the transmission of a frame have failed
    /// </summary>
    public class FrameTransmissionFailedEventArgs<TFrame> : EventArgs {
        #region Public Interfaces
        /// <summary>
        /// Gets the frame that failed to be transmitted
        /// </summary>
        public TFrame Frame {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of FrameTransmissionFailedEventArgs
        /// </summary>
        /// <param name="frame">Frame that failed to be transmitted</param>
        public FrameTransmissionFailedEventArgs(TFrame frame) {
            Frame = frame;
        }
        #endregion
    }
}

using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Event for when a frame is received
    /// </summary>
    public class FrameReceivedEventArgs<TFrame> : EventArgs {
        #region Public Interfaces
        /// <summary>
        /// Gets the frame that was received
        /// </summary>
        public TFrame Frame {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of FrameReceivedEventArgs
        /// </summary>
        /// <param name="frame">Frame that was received</param>
        public FrameReceivedEventArgs(TFrame frame) {
            Frame = frame;
        }
        #endregion
    }
}

using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol {
    /// <summary>
    /// Event for when a frame is transmitted
    /// </summary>
    public class FrameTransmittedEventArgs<TFrame> : EventArgs {
        #region Public Interfaces
        /// <summary>
        /// Gets the frame that was transmitted
        /// </summary>
        public TFrame Frame {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of FrameTransmittedEventArgs
        /// </summary>
        /// <param name="frame">Frame that was transmitted</param>
        public FrameTransmittedEventArgs(TFrame frame) {
            Frame = frame;
        }
        #endregion
    }
}

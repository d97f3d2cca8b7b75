using System;

namespace Talralor.BleLibrary.Service.DFU
{
    public class DfuProgressEventArgs : EventArgs
    {
        private DfuStatus _Status;
        public DfuStatus Status
        {
            get { return _Status; }
            private set { _Status = value; }
        }

        /// <summary>
        /// Bytes of the current image sent so far; 0 for a step that sends no image data.
        /// </summary>
        public int BytesSent { get; private set; }

        /// <summary>
        /// Size of the current image in bytes; 0 for a step that sends no image data.
        /// </summary>
        public int BytesTotal { get; private set; }

        public DfuProgressEventArgs(DfuStatus status)
            : this(status, 0, 0)
        {
        }

        public DfuProgressEventArgs(DfuStatus status, int bytesSent, int bytesTotal)
        {
            this.Status = status;
            this.BytesSent = bytesSent;
            this.BytesTotal = bytesTotal;
        }
    }
}

using System;
using ComLib.DataPoint;

namespace ComLib
{
    /// <summary>
    /// Queue of pending data point writes that keeps retrying until it is empty and reports
    /// failures through an event instead of throwing.
    /// </summary>
    public interface IDataPointWriteQueue
    {
        #region [Properties]

        /// <summary>
        /// True, if queue is not empty and write attempts are ongoing. Else false.
        /// </summary>
        bool IsBusy { get; }

        #endregion

        #region [Events]

        /// <summary>
        /// Raised when <see cref="IsBusy"/> changed.
        /// </summary>
        event EventHandler BusyChanged;

        /// <summary>
        /// Raised when a write fails.
        /// </summary>
        event EventHandler<CommunicationErrorOccuredEventArgs> CommunicationErrorOccured;

        #endregion

        #region [Methods]

        /// <summary>
        /// Start handling queue.
        /// </summary>
        void Activate();

        /// <summary>
        /// Write datapoint to queue. Queue has limited size (QUEUE_MAX_SIZE), least recently updated data point will be removed if queue is full.
        /// </summary>
        /// <param name="dataPoint">DataPoint which will be written.</param>
        void Write(IDataPoint dataPoint);

        #endregion
    }
}

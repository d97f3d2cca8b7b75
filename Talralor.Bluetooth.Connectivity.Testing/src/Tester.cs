using System;
using System.Threading;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.Testing
{
    /// <summary>
    ///     A radio tester.
    /// </summary>
    public class Tester : IDisposable, ITester
    {
        #region Enumerations

        /// <summary>
        ///     This is the list of available commands.
        /// </summary>
        private enum Command : byte
        {
            /// <summary>
            ///     The Default command.
            /// </summary>
            Default = 0x01,

            /// <summary>
            ///     Request that the device enter a specific radio mode.
            /// </summary>
            SetRfMode = 0x10,

            /// <summary>
            ///     Request the current radio mode.
            /// </summary>
            GetRfMode = 0x11,

            /// <summary>
            ///     Request that an uncalibrated attenuation be applied at the radio.
            /// </summary>
            SetRfAttenuationUncalibrated = 0x20,

            /// <summary>
            ///     Request the current attenuation.
            /// </summary>
            GetRfAttenuation = 0x21,

            /// <summary>
            ///     Request that the attenuation level be applied at the radio.
            /// </summary>
            SetRfAttenuation = 0x22,

            /// <summary>
            ///     Request the range of available attenuations.
            /// </summary>
            GetRfAttenuationRange = 0x23,

            /// <summary>
            ///     Request the applicable power level at the radio.
            /// </summary>
            ReadRfPower = 0x40,

            /// <summary>
            ///     Execute a direct test mode command.
            /// </summary>
            Dtm = 0x50,

            /// <summary>
            ///     Request the current calibration state.
            /// </summary>
            CheckCalibration = 0x70,
        }

        #endregion

        #region Constants

        /// <summary>
        ///     Default response timeout (maximum time to wait for replies from targets), in milliseconds.
        /// </summary>
        private const int DefaultResponseTimeout = 500;

        /// <summary>
        ///     Result for a successful command.
        /// </summary>
        private const byte ResultSuccess = 0x00;

        #endregion

        #region Private variables

        /// <summary>
        ///     Is this instance disposed?
        /// </summary>
        private bool disposed;

        #endregion

        #region Properties

        /// <summary>
        ///     The transport used to send commands and receive responses.
        /// </summary>
        public ITransport Transport { get; private set; }

        /// <summary>
        ///     Sets the response timeout in milliseconds
        /// </summary>
        public int ResponseTimeout { get; set; }


        /// <summary>
        ///     Gets the log.
        /// </summary>
        public ILog Log { get; }

        #endregion

        #region Constructors and Dispose

        /// <summary>
        ///     Initialize the radio tester.
        /// </summary>
        /// <param name="transport">The transport.</param>
        /// <param name="resetTransport">Set to true to reset the underlying transport, otherwise false.</param>
        public Tester(ITransport transport, bool resetTransport = true)
        {
            Log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.Tester.Tester");

            Utility.CheckReferences(false);

            // Can be changed later, and each request reads the current value when it starts
            // waiting.
            ResponseTimeout = DefaultResponseTimeout;

            Transport = transport;
            if (resetTransport)
            {
                // The reset runs before the handler is attached, so nothing the reset produces
                // reaches this tester's frame handler. A null transport throws
                // NullReferenceException here, or on the subscription below when no reset is asked
                // for.
                Transport.Reset();
            }
            Transport.FrameReceived += TransportFrameReceived;
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="Tester" /> class.
        /// </summary>
        ~Tester()
        {
            // Passes false, so no managed objects are touched from the finalizer, since they may
            // already have been finalized.
            Dispose(false);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is tested and set under the lock, so only the first of several concurrent
            // Dispose calls runs Dispose(true).
            lock (this)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
            }

            Dispose(true);
            // Managed cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Invoke the Default command.
        /// </summary>
        public void Default()
        {
            CheckDisposed();

            var response = RequestResponse((byte) Command.Default, null);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.Default));
            }
            // Only the result byte is examined, and any extra reply bytes are ignored.
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}", (byte) Command.Default,
                    result));
            }
        }

        /// <summary>
        ///     Invoke the SetRfMode command.
        /// </summary>
        public void SetRfMode(RfMode mode)
        {
            CheckDisposed();

            var response = RequestResponse((byte) Command.SetRfMode, new[] {(byte) mode});
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.SetRfMode));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}", (byte) Command.SetRfMode,
                    result));
            }
        }

        /// <summary>
        ///     Invoke the GetRfMode command.
        /// </summary>
        public RfMode GetRfMode()
        {
            CheckDisposed();

            var response = RequestResponse((byte) Command.GetRfMode, null);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.GetRfMode));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}", (byte) Command.GetRfMode,
                    result));
            }
            if (response.Length < 2)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.GetRfMode));
            }
            // The byte is cast without a range check, so a value outside RfMode's members comes
            // back as an undefined enum value.
            return (RfMode) response[1];
        }

        public void SetRfAttenuationUncalibrated(int attenuation)
        {
            CheckDisposed();

            var request = new byte[2];
            // The value is sent as two little-endian bytes. Anything outside 0 to 65535 wraps in
            // the ushort cast.
            BufferAccess.WriteUInt16LittleEndian((ushort) attenuation, request, 0);
            var response = RequestResponse((byte) Command.SetRfAttenuationUncalibrated, request);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.SetRfAttenuationUncalibrated));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}",
                    (byte) Command.SetRfAttenuationUncalibrated,
                    result));
            }
        }

        /// <summary>
        ///     Invoke the SetRfAttenuation command.
        /// </summary>
        public void SetRfAttenuation(int attenuation, out int effectiveAttenuation)
        {
            CheckDisposed();

            // Each call asks the device for its calibration state first. On firmware 7.12 or older
            // that check answers false without sending anything, so the uncalibrated command is
            // used.
            if (CheckCalibration())
            {
                var request = new byte[2];
                BufferAccess.WriteUInt16LittleEndian((ushort) attenuation, request, 0);
                var response = RequestResponse((byte) Command.SetRfAttenuation, request);
                if (response == null || response.Length < 1)
                {
                    throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                        (byte) Command.SetRfAttenuation));
                }
                var result = response[0];
                if (result != ResultSuccess)
                {
                    throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}",
                        (byte) Command.SetRfAttenuation,
                        result));
                }
                // A calibrated reply holds the result byte, then the echoed requested attenuation
                // in bytes 1-2 and the effective attenuation in bytes 3-4, both little-endian.
                if (response.Length < 5)
                {
                    throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                        (byte) Command.SetRfAttenuation));
                }
                var requestedAtt = BufferAccess.ReadUInt16LittleEndian(response, 1);
                // Only 0 to 65535 survive the ushort cast unchanged. Any value outside that range
                // is sent wrapped, its echo cannot equal it, and the call throws.
                if (requestedAtt != attenuation)
                {
                    throw new Exception(string.Format("Unexpected response for command '0x{0:x2}'",
                        (byte) Command.SetRfAttenuation));
                }
                effectiveAttenuation = BufferAccess.ReadUInt16LittleEndian(response, 3);
            }
            else
            {
                // The uncalibrated command returns no effective value, so 0 is reported.
                SetRfAttenuationUncalibrated(attenuation);
                effectiveAttenuation = 0;
            }
        }

        /// <summary>
        ///     Invoke the GetRfAttenuation command.
        /// </summary>
        public void GetRfAttenuation(out int requestedAttenuation, out int effectiveAttenuation)
        {
            CheckDisposed();

            var response = RequestResponse((byte) Command.GetRfAttenuation, null);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.GetRfAttenuation));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}",
                    (byte) Command.GetRfAttenuation,
                    result));
            }
            if (response.Length < 3)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.GetRfAttenuation));
            }
            requestedAttenuation = BufferAccess.ReadUInt16LittleEndian(response, 1);
            // The effective attenuation is optional in this reply. A 3- or 4-byte reply reports it
            // as 0.
            if (response.Length >= 5) effectiveAttenuation = BufferAccess.ReadUInt16LittleEndian(response, 3);
            else effectiveAttenuation = 0;
        }

        /// <summary>
        ///     Get the range of radio attenuations available for the specified mode.
        /// </summary>
        /// <param name="mode">The RF mode to get the range for.</param>
        /// <param name="minAttenuation">The minimum attenuation</param>
        /// <param name="maxAttenuation">The maximum attenuation</param>
        /// <exception cref="T:System.Exception">This function will throw an exception on error.</exception>
        public void GetRfAttenuationRange(RfMode mode, out int minAttenuation, out int maxAttenuation)
        {
            CheckDisposed();

            // Requires application version 9.10 or later. For example, 9.9 throws
            // NotSupportedException before anything is sent, while 10.0 is accepted.
            if (Transport.ApplicationInfo.Major < 9 ||
                Transport.ApplicationInfo.Major == 9 && Transport.ApplicationInfo.Minor < 10)
                throw new NotSupportedException("Get attenuation range not supported by device.");

            var response = RequestResponse((byte) Command.GetRfAttenuationRange, new[] {(byte) mode});
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.GetRfAttenuationRange));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}",
                    (byte) Command.GetRfAttenuationRange,
                    result));
            }
            if (response.Length < 5)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.GetRfAttenuationRange));
            }
            minAttenuation = BufferAccess.ReadUInt16LittleEndian(response, 1);
            maxAttenuation = BufferAccess.ReadUInt16LittleEndian(response, 3);
        }

        /// <summary>
        ///     Invoke the ReadRfPower command.
        /// </summary>
        public short ReadRfPower()
        {
            CheckDisposed();

            var response = RequestResponse((byte) Command.ReadRfPower, null);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.ReadRfPower));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}", (byte) Command.ReadRfPower,
                    result));
            }
            if (response.Length < 3)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.ReadRfPower));
            }
            // Read as a signed 16-bit little-endian value. For example, bytes 0x9C 0xFF give -100.
            return BufferAccess.ReadInt16LittleEndian(response, 1);
        }

        /// <summary>
        ///     Execute a Dtm command
        /// </summary>
        /// <param name="command">The DTM command value.</param>
        /// <returns>Response value.</returns>
        /// <exception cref="T:System.Exception">This function will throw an exception on error.</exception>
        public ushort DtmCommand(ushort command)
        {
            CheckDisposed();

            var request = new byte[2];
            BufferAccess.WriteUInt16LittleEndian(command, request, 0);
            var response = RequestResponse((byte) Command.Dtm, request);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.Dtm));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}", (byte) Command.Dtm,
                    result));
            }
            if (response.Length < 3)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.Dtm));
            }
            // This is the 16-bit value from bytes 1-2 of the reply, separate from the result byte
            // checked above.
            return BufferAccess.ReadUInt16LittleEndian(response, 1);
        }

        public void SetDtmPower(sbyte level)
        {
            CheckDisposed();

            // The level's low six bits are placed in bits 8 to 13 of the command word. For
            // example, level 4 gives 0x800B | 0x0400 = 0x840B, and level -1 keeps 0x3F and gives
            // 0xBF0B.
            var command = (ushort) (0x800B | ((level & 0x3F) << 8)); // Set TX power
            var result = DtmCommand(command);
            // DtmCommand has already rejected a nonzero result byte, so this checks the 16-bit
            // value the DTM command returned.
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("DTM command failed with response 0x{0:X4}", result));
            }
        }

        /// <summary>
        ///     Queries the device if it has been calibrated.
        /// </summary>
        /// <returns>True, if calibrated, otherwise false.</returns>
        public bool CheckCalibration()
        {
            CheckDisposed();

            // Versions up to and including 7.12 are treated as uncalibrated without asking the
            // device. 7.13 and later send the query.
            if (Transport.ApplicationInfo.Major < 7 ||
                Transport.ApplicationInfo.Major == 7 && Transport.ApplicationInfo.Minor <= 12) return false;

            var response = RequestResponse((byte) Command.CheckCalibration, null);
            if (response == null || response.Length < 1)
            {
                throw new Exception(string.Format("Unexpected response received for command '0x{0:x2}'",
                    (byte) Command.CheckCalibration));
            }
            var result = response[0];
            if (result != ResultSuccess)
            {
                throw new Exception(string.Format("Command '0x{0:x2}' failed with result {1}",
                    (byte) Command.CheckCalibration,
                    result));
            }
            if (response.Length < 2)
            {
                throw new Exception(string.Format("Missing data in response for command '0x{0:x2}'",
                    (byte) Command.CheckCalibration));
            }
            // Any nonzero byte means calibrated.
            return response[1] != 0;
        }

        #endregion

        #region Request/Response handling

        /// <summary>
        ///     Send a command to the DUT.
        ///     The payload of the response is returned in response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="payload">The payload.</param>
        protected byte[] RequestResponse(byte command, byte[] payload)
        {
            CheckDisposed();

            // An empty payload sends a one-byte frame that holds only the command.
            if (payload == null)
            {
                payload = new byte[0];
            }

            byte[] response = null;
            var completed = new AutoResetEvent(false);

            // Subscribed for one call only. It ignores frames of other types, empty frames and
            // frames whose first byte does not echo this command, so unrelated traffic never
            // completes the wait.
            EventHandler<FrameReceivedEventArgs> handler = (sender, e) =>
            {
                if (e.Frame.Type != FrameType.CommandAcknowledged)
                {
                    return;
                }
                if (e.Frame.Data.Length < 1)
                {
                    return;
                }
                if (e.Frame.Data[0] != command)
                {
                    return;
                }
                // The echoed command byte is stripped, so element 0 of the returned array is the
                // result code. For example, frame data {0x21, 0x00, 0x10, 0x00} gives {0x00, 0x10,
                // 0x00}.
                response = new byte[e.Frame.Data.Length - 1];
                Array.Copy(e.Frame.Data, 1, response, 0, response.Length);
                completed.Set();
            };

            try
            {
                // The handler is attached before the frame is sent, so a reply that arrives before
                // WaitOne starts is still caught.
                Transport.FrameReceived += handler;

                // The request frame is the command byte followed by the payload. For example,
                // command 0x10 with payload {0x02} gives {0x10, 0x02}.
                var request = new byte[1 + payload.Length];
                request[0] = command;
                Array.Copy(payload, 0, request, 1, payload.Length);
                Transport.TransmitFrame(new Frame(FrameType.CommandAcknowledged, request));

                // ResponseTimeout is in milliseconds. Timeout.Infinite (-1) waits without limit,
                // and any other negative value makes WaitOne throw ArgumentOutOfRangeException.
                if (!completed.WaitOne(ResponseTimeout))
                {
                    Log.WarnFormat("No response received for command '0x{0:x2}' (Timeout)", command);
                    throw new TimeoutException(string.Format("No response received for command '0x{0:x2}' (Timeout)",
                        command));
                }
            }
            finally
            {
                // Detached on every path, including timeout and transmit failure, so handlers from
                // earlier calls never pile up on the transport.
                Transport.FrameReceived -= handler;
            }

            return response;
        }

        private void TransportFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            switch (e.Frame.Type)
            {
            }
        }

        #endregion

        #region Dispose Pattern

        /// <summary>
        ///     Releases all resources associated with this Tester.
        /// </summary>
        /// <param name="disposing">Will be <c>true</c> if the method is called by the Dispose() method.</param>
        /// <remarks>
        ///     disposing will be false if called from the finalizer (Finalize).
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // The log is disposed only when it implements IDisposable.
            if (disposing)
            {
                // Detaching stops the transport from keeping this tester reachable through its
                // event.
                Transport.FrameReceived -= TransportFrameReceived;
                (Log as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        ///     Asserts that this instance has not been disposed, or else throws an exception.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed.</exception>
        private void CheckDisposed()
        {
            // Checked only on entry. A request already waiting when Dispose runs continues until
            // its reply arrives or it times out.
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        #endregion
    }
}

/*
 * Immutable record of why the device last reset: a 32-bit reason plus four 16-bit values, read
 * little-endian from the tail of a startup indication by TransportHdlc.
 */
namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class ResetInfo
    {
        private readonly uint _resetReason;

        private readonly ushort _cause;

        private readonly ushort _currentProcess;

        private readonly ushort _senderProcess;

        private readonly ushort _event;

        public uint ResetReason => _resetReason;

        public ushort Cause => _cause;

        public ushort CurrentProcess => _currentProcess;

        public ushort SenderProcess => _senderProcess;

        public ushort Event => _event;

        public ResetInfo(uint resetReason, ushort cause, ushort currentProcess, ushort senderProcess, ushort @event)
        {
            _resetReason = resetReason;
            _cause = cause;
            _currentProcess = currentProcess;
            _senderProcess = senderProcess;
            _event = @event;
        }

        /// <summary>
        /// The reason prints as eight hex digits and the rest in decimal; reason 4 and cause 1 with
        /// zeros give "Reason:0x00000004 Cause:1 Current:0 Sender:0 Event:0".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Reason:0x{0:X8} Cause:{1} Current:{2} Sender:{3} Event:{4}", (object)this.ResetReason, (object)this.Cause, (object)this.CurrentProcess, (object)this.SenderProcess, (object)this.Event);
        }
    }
}

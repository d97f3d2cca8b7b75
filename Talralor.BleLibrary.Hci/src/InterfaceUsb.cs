using LibUsbDotNet;

namespace Talralor.BleLibrary.Hci
{
    /// <summary>
    /// A USB HCI adapter for <see cref="CentralFactory.GetCentral(InterfaceUsb, string)"/>: wraps the
    /// USB device that 022's InterfaceUsb lists.
    /// </summary>
    public sealed class InterfaceUsb
    {
        public UsbDevice Device { get; }

        public InterfaceUsb(UsbDevice device)
        {
            Device = device;
        }
    }
}

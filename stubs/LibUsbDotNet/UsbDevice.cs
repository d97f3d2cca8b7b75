// Stand-in for LibUsbDotNet's UsbDevice, IUsbDevice and UsbError (the package is not served):
// only the members 022 calls. No USB back end is linked in, so AllDevices finds no device.
using System;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// An opened or openable USB device.
    /// </summary>
    public abstract class UsbDevice
    {
        /// <summary>
        /// Raised on USB errors of any device.
        /// </summary>
        public static event EventHandler<UsbError> UsbErrorEvent;

        /// <summary>
        /// Every USB device the system offers. Without a USB back end the list is empty.
        /// </summary>
        public static UsbRegDeviceList AllDevices
        {
            get { return new UsbRegDeviceList(); }
        }

        /// <summary>
        /// Text of the last USB error; without a USB back end no error occurs.
        /// </summary>
        public static string LastErrorString
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Releases the USB back end; with none linked in there is nothing to release.
        /// </summary>
        public static void Exit()
        {
        }

        public abstract UsbDeviceInfo Info { get; }

        public abstract bool IsOpen { get; }

        public abstract bool Open();

        public abstract bool Close();

        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);

        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);

        public abstract bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred);
    }

    /// <summary>
    /// A whole device (not one interface of it): configuration and interfaces are selected by
    /// the caller.
    /// </summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceID);

        bool ReleaseInterface(int interfaceID);
    }

    /// <summary>
    /// A USB error reported through <see cref="UsbDevice.UsbErrorEvent"/>.
    /// </summary>
    public class UsbError : EventArgs
    {
    }
}

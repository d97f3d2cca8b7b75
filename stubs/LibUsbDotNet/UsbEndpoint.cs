// Stand-in for LibUsbDotNet's UsbEndpointReader and UsbEndpointWriter (the package is not
// served): only the members 022 calls.
using System;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// An IN endpoint. While DataReceivedEnabled is set, every transfer read from it is reported
    /// through DataReceived.
    /// </summary>
    public abstract class UsbEndpointReader
    {
        public event EventHandler<EndpointDataEventArgs> DataReceived;

        public virtual bool DataReceivedEnabled { get; set; }
    }

    /// <summary>
    /// An OUT endpoint. EndpointInfo is null when the device has no such endpoint.
    /// </summary>
    public abstract class UsbEndpointWriter
    {
        public abstract UsbEndpointInfo EndpointInfo { get; }

        public abstract ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength);
    }

    /// <summary>
    /// Describes one endpoint.
    /// </summary>
    public class UsbEndpointInfo
    {
        public UsbEndpointInfo(UsbEndpointDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public UsbEndpointDescriptor Descriptor { get; }
    }

    public class UsbEndpointDescriptor
    {
        public UsbEndpointDescriptor(short maxPacketSize)
        {
            MaxPacketSize = maxPacketSize;
        }

        public short MaxPacketSize { get; }
    }
}

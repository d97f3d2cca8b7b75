// Stand-in for the LibUsbDotNet.Main and LibUsbDotNet.Info types 022 uses (the package is not
// served): registry entries, endpoint ids, setup packets, error codes and event data.
using System;
using System.Collections.Generic;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// One device the system offers; Open gives the opened device.
    /// </summary>
    public abstract class UsbRegistry
    {
        public abstract bool Open(out UsbDevice usbDevice);
    }

    /// <summary>
    /// The devices found by <see cref="UsbDevice.AllDevices"/>.
    /// </summary>
    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
        Ep02 = 0x82,
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
        Ep02 = 0x02,
    }

    [Flags]
    public enum UsbCtrlFlags : byte
    {
        Direction_Out = 0x00,
        Recipient_Device = 0x00,
        RequestType_Class = 0x20,
    }

    public enum ErrorCode
    {
        None = 0,
    }

    /// <summary>
    /// The setup stage of a control transfer.
    /// </summary>
    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, int value, int index, int length)
        {
            RequestType = requestType;
            Request = request;
            Value = (short)value;
            Index = (short)index;
            Length = (short)length;
        }
    }

    /// <summary>
    /// One transfer read from an IN endpoint: the first Count bytes of Buffer.
    /// </summary>
    public class EndpointDataEventArgs : EventArgs
    {
        public EndpointDataEventArgs(byte[] buffer, int count)
        {
            Buffer = buffer;
            Count = count;
        }

        public byte[] Buffer { get; }

        public int Count { get; }
    }
}

namespace LibUsbDotNet.Info
{
    /// <summary>
    /// What a device tells about itself.
    /// </summary>
    public class UsbDeviceInfo
    {
        public UsbDeviceInfo(UsbDeviceDescriptor descriptor, string serialString)
        {
            Descriptor = descriptor;
            SerialString = serialString;
        }

        public UsbDeviceDescriptor Descriptor { get; }

        public string SerialString { get; }
    }

    public class UsbDeviceDescriptor
    {
        public UsbDeviceDescriptor(short vendorID, short productID)
        {
            VendorID = vendorID;
            ProductID = productID;
        }

        public short VendorID { get; }

        public short ProductID { get; }
    }
}

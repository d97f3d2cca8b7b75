/*
 * Enumerates USB devices through LibUsbDotNet and wraps each one with a display description and an
 * identifier, both taken from the serial string and descriptor IDs when it is constructed. Each
 * GetList overload opens every registered device, wraps it, then closes it, so the returned
 * objects hold closed devices. The (vendorId, productId) overload keeps only devices whose IDs
 * match.
 */
using System;
using System.Collections.Generic;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using LibUsbDotNet;
using LibUsbDotNet.Main;
// ReSharper disable PossibleMultipleEnumeration

namespace Talralor.Bluetooth.Hci.Usb
{
	public sealed class InterfaceUsb : IInterface
	{
		public string Identifier { get; }

		public string Description { get; }

		public UsbDevice Device { get; }

		public InterfaceUsb(UsbDevice device)
		{
			Device = device;
			Identifier = GetIdentifier(device);
			Description = GetDescription(device);
		}

		public override string ToString()
		{
			return Description;
		}

		public static IEnumerable<InterfaceUsb> GetList(int vendorId, int productId)
		{
			var list = new List<InterfaceUsb>();

			foreach (UsbRegistry usbRegistry in UsbDevice.AllDevices)
			{
				UsbDevice usbDevice;

				if (usbRegistry.Open(out usbDevice))
				{
					// Both sides are cast to short so that IDs above 0x7FFF compare correctly,
					// e.g. productId 0xAD83 (44419) becomes -21117, the same signed value the
					// descriptor holds.
					if (usbDevice.Info.Descriptor.VendorID == (short)vendorId && usbDevice.Info.Descriptor.ProductID == (short)productId)
					{
						list.Add(new InterfaceUsb(usbDevice));
					}

					// Identifier and Description are already captured, so the device can be closed
					// here; whoever uses Device must open it again.
					usbDevice.Close();
				}
			}

			return list;
		}

		public static IEnumerable<InterfaceUsb> GetList()
		{
			var list = new List<InterfaceUsb>();

			foreach (UsbRegistry usbRegistry in UsbDevice.AllDevices)
			{
				UsbDevice usbDevice;

				if (usbRegistry.Open(out usbDevice))
				{
					list.Add(new InterfaceUsb(usbDevice));

					usbDevice.Close();
				}
			}

			return list;
		}

		private static string GetDescription(UsbDevice usbDevice)
		{
			if (String.IsNullOrEmpty(usbDevice.Info.SerialString))
			{
				return String.Format("USB - VID:0x{0:X4} PID:0x{1:X4}", usbDevice.Info.Descriptor.VendorID, usbDevice.Info.Descriptor.ProductID);
			}

			// Masking with 0xFFFF undoes sign extension of the short IDs, so 0xAD83 compares as
			// 44419 rather than a negative number.
			if ((usbDevice.Info.Descriptor.VendorID & 0xFFFF) == 0x1915 && (usbDevice.Info.Descriptor.ProductID & 0xFFFF) == 0xAD83)
			{
				return "Talralor HCI Dongle (" + usbDevice.Info.SerialString + ")";
			}

			if ((usbDevice.Info.Descriptor.VendorID & 0xFFFF) == 0x2FE3 && (usbDevice.Info.Descriptor.ProductID & 0xFFFF) == 0x000B)
			{
				return "Zephyr HCI Dongle (" + usbDevice.Info.SerialString + ")";
			}

			if ((usbDevice.Info.Descriptor.VendorID & 0xFFFF) == 0x20F4 && (usbDevice.Info.Descriptor.ProductID & 0xFFFF) == 0x110B) // Trendnet TBW-110UB
			{
				return "TRENDnet TBW-110UB (" + usbDevice.Info.SerialString + ")";
			}

			return String.Format("USB - VID:0x{0:X4} PID:0x{1:X4} Serial:{2}", usbDevice.Info.Descriptor.VendorID, usbDevice.Info.Descriptor.ProductID, usbDevice.Info.SerialString);
		}

		private static string GetIdentifier(UsbDevice usbDevice)
		{
			// Only the serial string is used, so devices with an empty serial all get "USB()".
			return "USB(" + usbDevice.Info.SerialString + ")";
		}
	}
}

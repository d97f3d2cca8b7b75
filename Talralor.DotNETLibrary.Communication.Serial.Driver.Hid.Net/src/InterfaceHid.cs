/*
 * Describes one connected HID device from Device.Net by its VID, PID and serial, with text forms
 * for display and identification. GetList enumerates connected HID devices, filters them by
 * optional VID, PID and serial, and wraps each match; a result can be passed to the Connection
 * constructor that takes an InterfaceHid.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net
{
    using System.Collections.Generic;
    using System.Linq;

    using Device.Net;

    using global::Hid.Net.Windows;

    /// <summary>
    /// Represents a generic HID device interface.
    /// </summary>
    public class InterfaceHid : IInterface
    {
        /// <summary>
        /// Set once in the constructor; every property reads from it.
        /// </summary>
        private readonly ConnectedDeviceDefinition deviceDefinition;

        /// <inheritdoc/>
        public string Identifier
        {
            get
            {
                return this.GetIdentifier();
            }
        }

        /// <inheritdoc/>
        public string Description
        {
            get
            {
                return this.GetDescription();
            }
        }

        /// <inheritdoc/>
        public int ProductId
        {
            get
            {
                // A missing ProductId is reported as 0; VendorId below does the same.
                return (int?)this.DeviceDefinition.ProductId ?? 0;
            }
        }

        /// <inheritdoc/>
        public int VendorId
        {
            get
            {
                return (int?)this.DeviceDefinition.VendorId ?? 0;
            }
        }

        /// <inheritdoc/>
        public string Serial
        {
            get
            {
                return this.DeviceDefinition.SerialNumber;
            }
        }

        /// <summary>
        /// Device definition from Device.Net.
        /// </summary>
        public ConnectedDeviceDefinition DeviceDefinition
        {
            get
            {
                return this.deviceDefinition;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceHid"/> class.
        /// </summary>
        /// <param name="deviceDefinition">Device definition.</param>
        public InterfaceHid(ConnectedDeviceDefinition deviceDefinition)
        {
            this.deviceDefinition = deviceDefinition;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Same text as Description.
            return this.Description;
        }

        /// <summary>
        /// Get a list of all HID interfaces on the system.
        /// </summary>
        /// <param name="vendorId">Optional filter for VID.</param>
        /// <param name="productId">Optional filter for PID.</param>
        /// <param name="serialnumber">Optional filter for serial.</param>
        /// <returns>List of all available HID interfaces.</returns>
        public static IEnumerable<InterfaceHid> GetList(int? vendorId = null, int? productId = null, string serialnumber = null)
        {
            // Collects only the devices that pass every filter given.
            List<InterfaceHid> result = new List<InterfaceHid>();
            // The VID/PID filter is also passed to the factory, and the loop below applies it
            // again to each returned definition.
            ConnectedDeviceDefinition[] deviceDefinitions = new FilterDeviceDefinition(
                    vendorId.HasValue ? (uint)vendorId.GetValueOrDefault() : (uint?)null,
                    productId.HasValue ? (uint)productId.GetValueOrDefault() : (uint?)null).CreateWindowsHidDeviceFactory().GetConnectedDeviceDefinitionsAsync().GetAwaiter().GetResult().ToArray();

            foreach (var deviceDefinition in deviceDefinitions)
            {
                if (vendorId.HasValue)
                {
                    // When a VID filter is set, definitions without a VendorId are skipped.
                    if (!deviceDefinition.VendorId.HasValue)
                    {
                        continue;
                    }

                    if (vendorId.Value != deviceDefinition.VendorId.Value)
                    {
                        continue;
                    }
                }

                if (productId.HasValue)
                {
                    if (!deviceDefinition.ProductId.HasValue)
                    {
                        continue;
                    }

                    if (productId.Value != deviceDefinition.ProductId.Value)
                    {
                        continue;
                    }
                }

                // Serial comparison is exact and case-sensitive; a null filter accepts every
                // device, including ones with no serial.
                if (serialnumber == null || serialnumber.Equals(deviceDefinition.SerialNumber))
                {
                    result.Add(new InterfaceHid(deviceDefinition));
                }
            }

            // Empty list when nothing matches.
            return result;
        }

        private string GetDescription()
        {
            // A null or empty serial drops the Serial part, e.g. "HID - VID:0x1234 PID:0x5678".
            if (string.IsNullOrEmpty(this.Serial))
            {
                return $"HID - VID:0x{this.VendorId:X4} PID:0x{this.ProductId:X4}";
            }

            return $"HID - VID:0x{this.VendorId:X4} PID:0x{this.ProductId:X4} Serial:{this.Serial}";
        }

        private string GetIdentifier()
        {
            // Compact form, e.g. "HID(VID:0x1234,PID:0x5678,Serial:A1)" or without ",Serial:…"
            // when there is none.
            if (string.IsNullOrEmpty(this.Serial))
            {
                return $"HID(VID:0x{this.VendorId:X4},PID:0x{this.ProductId:X4})";
            }

            return $"HID(VID:0x{this.VendorId:X4},PID:0x{this.ProductId:X4},Serial:{this.Serial})";
        }
    }
}

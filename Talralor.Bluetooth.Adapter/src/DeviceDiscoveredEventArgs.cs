/*
 * Carries one discovery report: the peer address, RSSI, connectability and the raw advertising and
 * scan response bytes, all fixed at construction. The constructor also parses the advertising data
 * followed by the scan response data into Info, so fields from both packets appear in one
 * AdvertiseInfoList.
 */
using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;

namespace Talralor.Bluetooth.Adapter
{
    // ##### SHORT DESCRIPTION ####
    // The DeviceDiscoveredEventArgs class is used when raising the DeviceDiscovered
    // event!
    // That event informs the application, that new data was received which did not 
    // only contain the address but additional discovery data.
    public class DeviceDiscoveredEventArgs
    {
        private BluetoothAddress _peerAddress;
        public BluetoothAddress PeerAddress
        {
            get
            {
                return _peerAddress;
            }
            private set
            {
                _peerAddress = value;
            }
        }

        private sbyte _rssi;
        public sbyte Rssi
        {
            get
            {
                return _rssi;
            }
            private set
            {
                _rssi = value;
            }
        }

        /// <summary>
        /// Holds the caller's array itself, not a copy, as does ScanResponseData.
        /// </summary>
        private byte[] _advertisingData;
        public byte[] AdvertisingData
        {
            get
            {
                return _advertisingData;
            }
            private set
            {
                _advertisingData = value;
            }
        }

        private byte[] _scanResponseData;
        public byte[] ScanResponseData
        {
            get
            {
                return _scanResponseData;
            }
            private set
            {
                _scanResponseData = value;
            }
        }

        private bool _isConnectable;
        public bool IsConnectable
        {
            get
            {
                return _isConnectable;
            }
            private set
            {
                _isConnectable = value;
            }
        }

        private AdvertiseInfoList _info;
        public AdvertiseInfoList Info
        {
            get
            {
                return _info;
            }
            private set
            {
                _info = value;
            }
        }

        public DeviceDiscoveredEventArgs(BluetoothAddress peerAddress, sbyte rssi, byte[] advertisingData, byte[] scanResponseData, bool isConnectable)
        {
            PeerAddress = peerAddress;
            Rssi = rssi;
            AdvertisingData = advertisingData;
            ScanResponseData = scanResponseData;
            IsConnectable = isConnectable;

            // prepare advertisings and scan response data
            byte[] temp = null;
            // When a scan response is present, the advertising data must not be null, since its
            // length is read. Example: 20 advertising bytes and 10 response bytes give a 30-byte
            // buffer with the response starting at index 20.
            if (scanResponseData != null)
            {
                temp = new byte[AdvertisingData.Length + ScanResponseData.Length];
                Array.Copy(AdvertisingData, 0, temp, 0, AdvertisingData.Length);
                Array.Copy(ScanResponseData, 0, temp, AdvertisingData.Length, ScanResponseData.Length);
            }
            else if (advertisingData != null)
            {
                // copy data as is
                temp = new byte[advertisingData.Length];
                Array.Copy(advertisingData, 0, temp, 0, advertisingData.Length);
            }

            // parse data
            if (temp != null)
            {
                Info = new AdvertiseInfoList(temp);
            }
            else
            {
                // With neither packet present, Info is an empty list rather than null.
                Info = new AdvertiseInfoList();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // This first check is always false, so the text starts without a separator and reads
            // as Peer:..., Rssi:..., Info:....
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.AppendFormat("Peer:{0}", this.PeerAddress);
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.AppendFormat("Rssi:{0}", this.Rssi);
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            sb.AppendFormat("Info:{0}", this.Info);
            return sb.ToString();
        }
    }
}

using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// List of the advertise info elements contained in advertising data
    /// </summary>
    public class AdvertiseInfoList : List<AdvertiseInfo>
    {
        private static readonly object _logLock = new object();
        private static ILog _Log = null;

        /// <summary>
        /// Instance of Logger, lazy initialized on first access
        /// </summary>
        public static ILog Log
        {
            get
            {
                lock (_logLock)
                {
                    if (_Log == null)
                        _Log = LogManager.GetLogger(typeof(AdvertiseInfoList).FullName);
                    return _Log;
                }
            }
        }

        /// <summary>
        /// Create an empty advertise info list
        /// </summary>
        public AdvertiseInfoList()
            : base()
        {
        }

        /// <summary>
        /// Decode raw advertising data into a advertise info list
        /// </summary>
        /// <param name="data">The raw advertising data</param>
        public AdvertiseInfoList(byte[] data)
            : this(data, 0, data.Length)
        { }

        /// <summary>
        /// Decode raw advertising data into a advertise info list
        /// </summary>
        /// <param name="data">The raw advertising data</param>
        /// <param name="offset">Start decoding the raw data at this offset</param>
        /// <param name="count">Number of bytes to decode</param>
        public AdvertiseInfoList(byte[] data, int offset, int count)
            : base()
        {
            // Elements are laid out back to back as [length][type][payload]. The length byte
            // counts the type byte plus the payload, so a length of 5 means 1 type byte and 4
            // payload bytes, and the next element starts 6 bytes later.
            int i = offset;
            while (i < (offset + count))
                try
                {
                    // Length of this data block including type (not including length field)
                    int length = data[i++];

                    // End of valid advertising data is indicated by length 0
                    if (length == 0)
                        break;

                    // Extract ad type
                    byte type = data[i];

                    // Type 0 is not a known AdvertisingInfoType and therefore invalid, abort decoding
                    if (type == 0)
                    {
                        // Stops decoding: the elements already added stay in the list, and nothing
                        // after this point is read.
                        if (Log.Level >= LogLevel.DEBUG)
                            Log.Debug("Type 0 is not a valid AdvertiseInfoType, abort decoding");
                        break;
                    }

                    // Check if the remaining data length is correct
                    byte[] d = new byte[length - 1];
                    // i points at the type byte, so the element occupies data[i] to data[i +
                    // length - 1]. The check is against the whole array, not offset + count.
                    if (data.Length < i + length)
                    {
                        if (Log.Level >= LogLevel.DEBUG)
                            Log.Debug(String.Format("The remaining data is shorter then the length {0} of type {1}, abort decoding", length, (AdvertiseInfoType)type));
                        break;
                    }
                    // The payload starts one byte after the type byte.
                    Array.Copy(data, i + 1, d, 0, length - 1);

                    AdvertiseInfo ai;
                    // Partial and complete lists share one decoder per UUID size. Types without a
                    // dedicated class fall back to the generic AdvertiseInfo.
                    switch ((AdvertiseInfoType)type)
                    {
                        case AdvertiseInfoType.Uuid16PartialList:
                        case AdvertiseInfoType.Uuid16CompleteList:
                            ai = new AdvertiseInfoUuid16List(type, d);
                            break;
                        case AdvertiseInfoType.Uuid32PartialList:
                        case AdvertiseInfoType.Uuid32CompleteList:
                            ai = new AdvertiseInfoUuid32List(type, d);
                            break;
                        case AdvertiseInfoType.Uuid128PartialList:
                        case AdvertiseInfoType.Uuid128CompleteList:
                            ai = new AdvertiseInfoUuid128List(type, d);
                            break;
                        case AdvertiseInfoType.ShortedLocalName:
                        case AdvertiseInfoType.LongLocalName:
                            ai = new AdvertiseInfoUtf8(type, d);
                            break;
                        case AdvertiseInfoType.Flags:
                            ai = new AdvertiseInfoFlags(type, d);
                            break;
                        case AdvertiseInfoType.ManufacturerSpecificData:
                            ai = new AdvertiseInfoManufacturerSpecificData(type, d);
                            break;
                        default:
                            ai = new AdvertiseInfo(type, d);
                            break;
                    }

                    Add(ai);

                    // Skip to the next AdvertiseInfo
                    i = i + length;
                }
                catch (Exception e)
                {
                    // A failing element is logged and decoding stops. The elements already added
                    // stay in the list.
                    if (Log.Level >= LogLevel.DEBUG)
                        Log.Debug("Failed to decode full advertising data: " + e.Message);
                    break;
                }
        }

        /// <summary>
        /// Returns the first AdvertiseInfo of the requested AdvertiseInfoType or null if there is none
        /// </summary>
        /// <param name="type">The AdvertiseInfoType to search for</param>
        public AdvertiseInfo Find(AdvertiseInfoType type)
        {
            // Matches on the advertising type only, so any subclass qualifies.
            return this.FirstOrDefault(ai => ai.Type == type);
        }

        /// <summary>
        /// Returns the first AdvertiseInfo of the type T and the requested AdvertiseInfoType or null if there is none
        /// </summary>
        /// <typeparam name="T">The AdvertiseInfo subtype to search for</typeparam>
        /// <param name="type">The AdvertiseInfoType to search for</param>
        public T Find<T>(AdvertiseInfoType type) where T : AdvertiseInfo
        {
            // Elements that are not of type T are skipped, even if their advertising type matches.
            return this.Select(ai => ai as T).FirstOrDefault(ai => ai != null && ai.Type == type);
        }

        /// <summary>
        /// Check if a given service is offered
        /// </summary>
        /// <param name="serviceUuid">Service to look for</param>
        /// <returns>True,  if the service is offered</returns>
        public bool CheckService(Uuid serviceUuid)
        {
            // Lists are checked from 128-bit to 16-bit, complete before partial. Only the first
            // element of each type is searched, so a second list of the same type is ignored.
            AdvertiseInfoUuid128List l128 = Find<AdvertiseInfoUuid128List>(AdvertiseInfoType.Uuid128CompleteList);
            if (l128 != null && l128.Contains(serviceUuid))
                return true;

            l128 = Find<AdvertiseInfoUuid128List>(AdvertiseInfoType.Uuid128PartialList);
            if (l128 != null && l128.Contains(serviceUuid))
                return true;

            AdvertiseInfoUuid32List l32 = Find<AdvertiseInfoUuid32List>(AdvertiseInfoType.Uuid32CompleteList);
            if (l32 != null && l32.Contains(serviceUuid))
                return true;

            l32 = Find<AdvertiseInfoUuid32List>(AdvertiseInfoType.Uuid32PartialList);
            if (l32 != null && l32.Contains(serviceUuid))
                return true;

            AdvertiseInfoUuid16List l16 = Find<AdvertiseInfoUuid16List>(AdvertiseInfoType.Uuid16CompleteList);
            if (l16 != null && l16.Contains(serviceUuid))
                return true;

            l16 = Find<AdvertiseInfoUuid16List>(AdvertiseInfoType.Uuid16PartialList);
            if (l16 != null && l16.Contains(serviceUuid))
                return true;

            return false;
        }

        /// <summary>
        /// Check if the given device name is advertised
        /// </summary>
        /// <param name="name">Name to look for</param>
        /// <returns>True, if the name matches the advertised name</returns>
        public bool CheckName(string name)
        {
            // The long name is compared first. The comparison is ordinal and case-sensitive
            // through string.Equals.
            AdvertiseInfoUtf8 advertisedName = Find<AdvertiseInfoUtf8>(AdvertiseInfoType.LongLocalName);
            if (advertisedName != null && advertisedName.Text.Equals(name))
                return true;

            advertisedName = Find<AdvertiseInfoUtf8>(AdvertiseInfoType.ShortedLocalName);
            if (advertisedName != null && advertisedName.Text.Equals(name))
                return true;

            return false;
        }

        /// <summary>
        /// Get the preferred name (complete name preferred over shorted name)
        /// </summary>
        /// <returns>The preferred name</returns>
        public string GetName()
        {
            // Returns null when neither a long nor a short local name element is present.
            AdvertiseInfoUtf8 advertisedName = Find<AdvertiseInfoUtf8>(AdvertiseInfoType.LongLocalName);
            if (advertisedName != null)
                return advertisedName.Text;

            advertisedName = Find<AdvertiseInfoUtf8>(AdvertiseInfoType.ShortedLocalName);
            if (advertisedName != null)
                return advertisedName.Text;

            return null;
        }

        /// <summary>
        /// Textual representation of the message
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (AdvertiseInfo info in this)
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(info);
            }
            // Returns an empty string for an empty list.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Convert the advertise data list into a raw data byte array suited for transmission
        /// </summary>
        /// <returns>The raw advertising data</returns>
        public byte[] ToByteArray()
        {
            // Each element writes its own length and type bytes, so the result can be read back by
            // the decoding constructor. Element order is kept.
            List<byte> d = new List<byte>();
            foreach (AdvertiseInfo ai in this)
                d.AddRange(ai.ToByteArray());
            return d.ToArray();
        }
    }
}

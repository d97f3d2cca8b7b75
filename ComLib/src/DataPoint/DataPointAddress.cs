using System;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.DataPoint
{
    /// <summary>
    /// Address of a data point: its <see cref="DpId"/> and, for data points with several instances,
    /// the instance number. On the wire the id is a 16-bit little-endian word; its top bit marks that
    /// an instance byte follows (3 address bytes instead of 2).
    /// </summary>
    public class DataPointAddress
    {
        private const ushort InstanceFlag = 0x8000;

        public DpId Id { get; }

        public byte? Instance { get; }

        public DataPointAddress(DpId id)
        {
            Id = id;
        }

        public DataPointAddress(DpId id, byte instance)
        {
            Id = id;
            Instance = instance;
        }

        public DataPointAddress(byte[] data, int offset)
        {
            var raw = BufferAccess.ReadUInt16LittleEndian(data, offset);
            Id = (DpId)(raw & ~InstanceFlag);
            if ((raw & InstanceFlag) != 0)
                Instance = data[offset + 2];
        }

        public byte[] GetRaw()
        {
            var raw = new byte[Instance.HasValue ? 3 : 2];
            BufferAccess.WriteUInt16LittleEndian((ushort)((ushort)Id | (Instance.HasValue ? InstanceFlag : 0)), raw, 0);
            if (Instance.HasValue)
                raw[2] = Instance.Value;
            return raw;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DataPointAddress;
            return other != null && other.Id == Id && other.Instance == Instance;
        }

        public override int GetHashCode()
        {
            return ((int)Id << 9) ^ (Instance.HasValue ? Instance.Value + 1 : 0);
        }

        public override string ToString()
        {
            return Instance.HasValue ? string.Format("{0}[{1}]", Id, Instance.Value) : Id.ToString();
        }
    }
}

using System;

namespace ComLib.Frame
{
    /// <summary>
    /// Wire layout is command byte, then payload bytes to the end.
    /// </summary>
    internal class RawFrame : IFrame
    {
        public CommandId Id { get; set; }

        public byte[] Payload { get; set; }

        public RawFrame(byte[] data)
        {
            if (data.Length < 1)
                throw new ArgumentException("A byte array of at least 1 byte length is expected by RawFrame constructor");
            Data = data;
        }

        public RawFrame(CommandId id) : this(id, new byte[] { })
        {
        }

        public RawFrame(CommandId id, byte[] payload)
        {
            Id = id;
            Payload = payload;
        }

        public byte[] Data
        {
            get
            {
                var data = new byte[1 + Payload.Length];
                data[0] = (byte)Id;
                Array.Copy(Payload, 0, data, 1, Payload.Length);
                return data;
            }
            set
            {
                Id = (CommandId)value[0];
                Payload = new byte[value.Length - 1];
                Array.Copy(value, 1, Payload, 0, Payload.Length);
            }
        }
    }
}

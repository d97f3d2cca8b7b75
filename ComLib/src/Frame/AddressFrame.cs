/*
 * Converts between a frame's bytes and its parts: a one-byte command id, a data point address and
 * a trailing payload. The byte constructor parses through the Data setter, while the other
 * constructors set the parts directly. The Data getter rebuilds the bytes from the current parts
 * on every read, so any change to Id, Address or Payload appears in the next Data.
 */
using System;
using ComLib.DataPoint;

namespace ComLib.Frame
{
	internal class AddressFrame : IFrame
	{
		public CommandId Id { get; set; }

		public DataPointAddress Address { get; set; }

		public byte[] Payload { get; set; }

		public AddressFrame(byte[] data)
		{
			if (data.Length < 3) {
				throw new ArgumentException("A byte array of at least 3 byte length is expected by AddressFrame constructor");
			}

			Data = data;
		}

		public AddressFrame(CommandId id, DataPointAddress address) : this(id, address, new byte[] { })
		{
		}

		public AddressFrame(CommandId id, DataPointAddress address, byte[] payload)
		{
			Id = id;
			Address = address;
			Payload = payload;
		}

		public byte[] Data {
			get {
				var expectedLength = 3 + Payload.Length;  // id + 2-byte address + payload

				if (Address.Instance.HasValue) {
					expectedLength++;  // 2-byte-Address + Instance = 3 bytes
				}

				var data = new byte[expectedLength];
				data[0] = (byte)Id;
				var rawAddress = Address.GetRaw();
				Array.Copy(rawAddress, 0, data, 1, rawAddress.Length);
				Array.Copy(Payload, 0, data, 1 + rawAddress.Length, Payload.Length);

				return data;
			}
			set {
				Id = (CommandId)value[0];
				Address = new DataPointAddress(value, 1);

				if (Address.Instance.HasValue) {
					Payload = new byte[value.Length - 1 - 3];  // remove 1 id byte and 3 address bytes
				} else {
					Payload = new byte[value.Length - 1 - 2];  // remove 1 id byte and 2-byte address
				}
				// The payload is the tail after the id and the address. For example, 6 bytes with
				// no instance give a 3-byte payload copied from index 3.
				Array.Copy(value, value.Length - Payload.Length, Payload, 0, Payload.Length);
			}
		}
	}
}

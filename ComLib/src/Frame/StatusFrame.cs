/*
 * Converts between a status frame's bytes and its parts: a one-byte command id, a data point
 * address and a final transmission status byte. The Data getter builds 4 bytes, or 5 when the
 * address has an instance, with the status always last. The setter reads the address from index 1
 * and the status from the last byte.
 */
using System;
using System.Linq;
using ComLib.DataPoint;

namespace ComLib.Frame
{
    internal class StatusFrame : IFrame
    {
		public CommandId Id { get; set; }

		public DataPointAddress Address { get; set; }

		public TransmissionStatus Status { get; set; }

		public StatusFrame(byte[] data)
		{
			if (data.Length < 4) {
				throw new ArgumentException("A byte array of at least 4 byte length is expected by StatusFrame constructor");
			}

			Data = data;
		}

		public StatusFrame(CommandId id, DataPointAddress address, TransmissionStatus status)
		{
			Id = id;
			Address = address;
			Status = status;
		}

		public byte[] Data {
			get {
				var expectedLength = 4;

				if (Address.Instance.HasValue) {
					expectedLength++;  // 2-byte-Address + Instance = 3 bytes
				}

				var data = new byte[expectedLength];
				data[0] = (byte)Id;
				var rawAddress = Address.GetRaw();
				Array.Copy(rawAddress, 0, data, 1, rawAddress.Length);
				data[expectedLength - 1] = (byte)Status;

				return data;
			}
			set {
				Id = (CommandId)value[0];
				Address = new DataPointAddress(value, 1);
				Status = (TransmissionStatus)value.Last();
			}
		}

    }
}

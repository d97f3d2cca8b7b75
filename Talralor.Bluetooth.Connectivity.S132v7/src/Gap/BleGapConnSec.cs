/*
 * Pairs a connection's security mode and level with its encryption key size. The buffer
 * constructor reads the packed mode byte through BleGapConnSecMode and then one key-size byte,
 * advancing offset by 2 in all.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapConnSec
	{
		public byte EncrKeySize
		{
			get;
			private set;
		}
		public BleGapConnSecMode SecMode
		{
			get;
			private set;
		}
		public BleGapConnSec(BleGapConnSecMode mode, byte keySize)
		{
			this.SecMode = mode;
			this.EncrKeySize = keySize;
		}
		public BleGapConnSec(byte[] data, ref int offset)
		{
			this.SecMode = new BleGapConnSecMode(data, ref offset);
			this.EncrKeySize = data[offset++];
		}
		public override string ToString()
		{
			// A key size of 0 leaves the key size out of the text.
			if (this.EncrKeySize > 0)
			{
				return string.Format("Mode:{0} Level:{1} Key Size:{2}", this.SecMode.Mode, this.SecMode.Level, this.EncrKeySize);
			}
			return string.Format("Mode:{0} Level:{1}", this.SecMode.Mode, this.SecMode.Level);
		}
		public override bool Equals(object obj)
		{
			// Requires the exact same runtime type, so a subclass instance never equals an
			// instance of this class.
			if (obj == null || obj.GetType() != base.GetType())
			{
				return false;
			}
			BleGapConnSec gapConnSec = obj as BleGapConnSec;
			return gapConnSec != null && this.EncrKeySize == gapConnSec.EncrKeySize && this.SecMode.Equals(gapConnSec.SecMode);
		}
	}
}

/*
 * Message classes for the alert notification profile that turn values into byte blocks and back.
 * Outgoing types build a DataBlock in Encode, adding zero bytes before each field until the block
 * length is a multiple of that field's alignment. Incoming types read from a byte array through a
 * shared ref offset. Before aligned fields they round the offset up by the same rule, so nested
 * decoders continue where the previous field ended. AnpsValueTag holds either a new-alert or an
 * unread-alert value and encodes whichever one it was built with.
 */
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Of = Talralor.BleLibrary.BriraVo.Driver.Ceva;
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	// AnpsEnableReq

	public class AnpsEnableReq : IEncodable
	{
		private ushort newAlertNtfCfg;
		private ushort unreadAlertStatusNtfCfg;

		/// <summary>
		/// Notification cfg bit field - PRF_CLI_START_IND/PRF_CLI_STOP_NTFIND value
		/// </summary>
		public ushort NewAlertNtfCfg { get { return newAlertNtfCfg; } private set { newAlertNtfCfg = value; } }

		/// <summary>
		/// Notification cfg bit field - PRF_CLI_START_IND/PRF_CLI_STOP_NTFIND value
		/// </summary>
		public ushort UnreadAlertStatusNtfCfg { get { return unreadAlertStatusNtfCfg; } private set { unreadAlertStatusNtfCfg = value; } }

		public AnpsEnableReq(ushort newAlertNtfCfg, ushort unreadAlertStatusNtfCfg)
		{
			this.NewAlertNtfCfg = newAlertNtfCfg;
			this.UnreadAlertStatusNtfCfg = unreadAlertStatusNtfCfg;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			// Pads with zero bytes until the length is even. The block starts empty, so this first
			// loop adds nothing; the loop before the second ushort adds bytes only if the first
			// one left an odd length.
			while (v1.Count % (2) != 0) { v1.Add((byte)0); }
			v1.Add(NewAlertNtfCfg);
			while (v1.Count % (2) != 0) { v1.Add((byte)0); }
			v1.Add(UnreadAlertStatusNtfCfg);
			return v1;
		}
	}

	// AnpsEnableRsp

	public class AnpsEnableRsp
	{
		private byte status;
		public byte Status { get { return status; } private set { status = value; } }
		public AnpsEnableRsp(byte[] data, ref int offset)
		{
			Status = data[offset++];
		}
	}

	// AnpsNtfAlertCmd

	public class AnpsNtfAlertCmd : IEncodable
	{
		private byte operation;
		private AnpsValueTag alertValue;

		/// <summary>
		/// See AnsOperationCode
		/// </summary>
		public byte Operation { get { return operation; } private set { operation = value; } }

		/// <summary>
		/// See AnpNewAlert and AnpUnreadAlert
		/// </summary>
		public AnpsValueTag Value { get { return alertValue; } private set { alertValue = value; } }

		public AnpsNtfAlertCmd(byte operation, AnpsValueTag value)
		{
			this.Operation = operation;
			this.Value = value;
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(Operation);
			// The tag's alignment is 1, so the value follows the operation byte with no padding.
			while (v1.Count % (Of.AnpsValueTag.Alignment) != 0) { v1.Add((byte)0); }
			v1.Add(Value.Encode());
			return v1;
		}
	}

	// AnpsNtfImmediateReqInd

	public class AnpsNtfImmediateReqInd
	{
		private byte alertType;
		private AnpCatIdBitMask catNtfCfg;

		/// <summary>
		/// type to notify from remote device
		/// </summary>
		public byte AlertType { get { return alertType; } private set { alertType = value; } }

		/// <summary>
		/// request to mask new alert ntf
		/// </summary>
		public AnpCatIdBitMask CatNtfCfg { get { return catNtfCfg; } private set { catNtfCfg = value; } }

		public AnpsNtfImmediateReqInd(byte[] data, ref int offset)
		{
			AlertType = data[offset++];
			// Rounds offset up to the next multiple of the bit mask alignment A using (offset + A
			// - 1) / A * A; an offset already on a multiple is left as is.
			offset = (offset + Of.AnpCatIdBitMask.Alignment - 1) / Of.AnpCatIdBitMask.Alignment * Of.AnpCatIdBitMask.Alignment;
			CatNtfCfg = new AnpCatIdBitMask(data, ref offset);
		}
	}

	// AnpsNtfStatusUpdateInd

	public class AnpsNtfStatusUpdateInd
	{
		private byte alertType;
		private ushort ntfCccCfg;
		private AnpCatIdBitMask catNtfCfg;

		/// <summary>
		/// AnpUnreadAlertStatus or AnpNewAlertStatus
		/// </summary>
		public byte AlertType { get { return alertType; } private set { alertType = value; } }

		/// <summary>
		/// Notification config index
		/// </summary>
		public ushort NtfCccCfg { get { return ntfCccCfg; } private set { ntfCccCfg = value; } }

		/// <summary>
		/// Catetory notification config
		/// </summary>
		public AnpCatIdBitMask CatNtfCfg { get { return catNtfCfg; } private set { catNtfCfg = value; } }

		public AnpsNtfStatusUpdateInd(byte[] data, ref int offset)
		{
			AlertType = data[offset++];
			// Rounds up to an even offset for the ushort. With AlertType at 0, offset is 1 and
			// becomes (1 + 1) / 2 * 2 = 2, so bytes 2 and 3 are read and offset then moves to 4.
			offset = (offset + 1) / 2 * 2;
			NtfCccCfg = BitConverter.ToUInt16(data, offset);
			offset = offset + 2;
			offset = (offset + Of.AnpCatIdBitMask.Alignment - 1) / Of.AnpCatIdBitMask.Alignment * Of.AnpCatIdBitMask.Alignment;
			CatNtfCfg = new AnpCatIdBitMask(data, ref offset);
		}
	}

	// AnpsValueTag

	public class AnpsValueTag : IEncodable
	{
		public static int Alignment { get { return (1); } }

		private ValueKind kind;
		private AnpNewAlert newAlert;
		private AnpUnreadAlert unreadAlertStatus;

		public AnpNewAlert NewAlert { get { return newAlert; } private set { newAlert = value; } }
		public AnpUnreadAlert UnreadAlertStatus { get { return unreadAlertStatus; } private set { unreadAlertStatus = value; } }
		public AnpsValueTag(AnpNewAlert newAlert)
		{
			kind = ValueKind.NewAlert;
			this.NewAlert = newAlert;
			this.UnreadAlertStatus = null;
		}

		public AnpsValueTag(AnpUnreadAlert unreadAlertStatus)
		{
			kind = ValueKind.UnreadAlertStatus;
			this.UnreadAlertStatus = unreadAlertStatus;
			this.NewAlert = null;
		}

		/// <summary>
		/// Decodes both alternatives from the same start. Each attempt works on a copy of offset,
		/// so the caller's offset is not moved. An attempt that throws, such as when fewer than two
		/// bytes remain, leaves that property null, and kind keeps its default, NewAlert.
		/// </summary>
		public AnpsValueTag(byte[] data, ref int offset)
		{
			try
			{
				int d1 = offset;
				NewAlert = new AnpNewAlert(data, ref d1);
			}
			catch { }
			try
			{
				int d1 = offset;
				UnreadAlertStatus = new AnpUnreadAlert(data, ref d1);
			}
			catch { }
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			DataBlock v2 = new DataBlock();
			// Only the alternative chosen by kind is encoded, so the other property may be null.
			switch (kind)
			{
			case ValueKind.NewAlert:
				v2 = NewAlert.Encode();
				break;
			case ValueKind.UnreadAlertStatus:
				v2 = UnreadAlertStatus.Encode();
				break;
			}
			v1.Add(v2);
			for (int i = v2.Count; i < 0; i++) { v1.Add((byte)0); }
			return v1;
		}

		private enum ValueKind
		{
			NewAlert,
			UnreadAlertStatus
		}
	}

	// AnpUnreadAlert

	public class AnpUnreadAlert : IEncodable
	{
		/// <summary>
		/// Every term is 1, so the alignment is 1 and the padding loops in Encode add nothing.
		/// </summary>
		public static int Alignment { get { return (Math.Max(Math.Max(1, sizeof(byte)), 1)); } }

		private byte catId;
		private byte nbUnreadAlert;

		public byte CatId { get { return catId; } private set { catId = value; } }
		public byte NbUnreadAlert { get { return nbUnreadAlert; } private set { nbUnreadAlert = value; } }
		public AnpUnreadAlert(byte catId, byte nbUnreadAlert)
		{
			this.CatId = catId;
			this.NbUnreadAlert = nbUnreadAlert;
		}

		/// <summary>
		/// Reads two consecutive bytes and advances offset by 2; a short array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public AnpUnreadAlert(byte[] data, ref int offset)
		{
			CatId = data[offset++];
			NbUnreadAlert = data[offset++];
		}

		public DataBlock Encode()
		{
			DataBlock v1 = new DataBlock();
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(CatId);
			while (v1.Count % (1) != 0) { v1.Add((byte)0); }
			v1.Add(NbUnreadAlert);
			while (v1.Count % (Alignment) != 0) { v1.Add((byte)0); }
			return v1;
		}
	}
}

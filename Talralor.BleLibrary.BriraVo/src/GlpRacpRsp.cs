/*
 * Carries a response made of an operation code, a response operator and an operand, and converts
 * it to and from bytes. The two single-byte fields come first, then the operand at the next even
 * offset, since GlpResponseOperand.Alignment is 2.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpRacpRsp: IEncodable
	{
		private byte opCode;
		private byte respOperator;
		private GlpResponseOperand operand;
		/// <summary>
		/// Evaluates to 2, taken from the operand; Encode pads its result to a multiple of this.
		/// </summary>
		public static int Alignment
		{
			get
			{
				return System.Math.Max(System.Math.Max(System.Math.Max(1, 1), 1), GlpResponseOperand.Alignment);
			}
		}
		public byte OpCode
		{
			get
			{
				return opCode;
			}
			private set
			{
				opCode = value;
			}
		}
		public byte RespOperator
		{
			get
			{
				return respOperator;
			}
			private set
			{
				respOperator = value;
			}
		}
		public GlpResponseOperand Operand
		{
			get
			{
				return operand;
			}
			private set
			{
				operand = value;
			}
		}
		public GlpRacpRsp(byte opCode, byte respOperator, GlpResponseOperand operand)
		{
			OpCode = opCode;
			RespOperator = respOperator;
			Operand = operand;
		}
		public GlpRacpRsp(byte[] data, ref int offset)
		{
			OpCode = Utility.ReadUInt8(data, offset++);
			RespOperator = Utility.ReadUInt8(data, offset++);
			// Rounds to even: two bytes read from offset 5 leave 7, which becomes 8; from an even
			// start no pad byte is skipped.
			offset = (offset + GlpResponseOperand.Alignment - 1) / GlpResponseOperand.Alignment * GlpResponseOperand.Alignment;
			Operand = new GlpResponseOperand(data, ref offset);
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.OpCode);
			while (dataBlock.Count % 1 != 0)
			{
				dataBlock.Add((byte)0);
			}
			dataBlock.Add(this.RespOperator);
			while (dataBlock.Count % GlpResponseOperand.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			// Operand must be set, since its Encode is called here.
			dataBlock.Add(this.Operand.Encode());
			while (dataBlock.Count % GlpRacpRsp.Alignment != 0)
			{
				dataBlock.Add((byte)0);
			}
			return dataBlock;
		}
	}
}

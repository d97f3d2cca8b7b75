/*
 * Combines encryption info and a master identifier into one key record. The buffer constructor
 * parses the 17-byte encryption info first and then the master identifier, using the same
 * advancing offset. Encode writes the two parts in that same order. The copy constructor
 * duplicates both parts through their own copy constructors, while the two-argument constructor
 * keeps the instances it is given.
 */
using Talralor.DotNETLibrary.Utility;
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEncKey : IEncodable
	{
		public BleGapEncInfo EncInfo
		{
			get;
			private set;
		}
		public BleGapMasterId MasterId
		{
			get;
			private set;
		}
		public BleGapEncKey()
		{
			this.EncInfo = new BleGapEncInfo();
			this.MasterId = new BleGapMasterId();
		}
		public BleGapEncKey(BleGapEncKey source)
		{
			this.EncInfo = new BleGapEncInfo(source.EncInfo);
			this.MasterId = new BleGapMasterId(source.MasterId);
		}
		/// <summary>
		/// Stores the references as given, so later changes to those objects show through this key.
		/// </summary>
		public BleGapEncKey(BleGapEncInfo encInfo, BleGapMasterId masterId)
		{
			if (encInfo == null)
			{
				throw new ArgumentNullException("encInfo");
			}
			if (masterId == null)
			{
				throw new ArgumentNullException("masterId");
			}
			this.EncInfo = encInfo;
			this.MasterId = masterId;
		}
		public BleGapEncKey(byte[] data, ref int offset)
		{
			this.EncInfo = new BleGapEncInfo(data, ref offset);
			this.MasterId = new BleGapMasterId(data, ref offset);
		}
		public DataBlock Encode()
		{
			return new DataBlock
			{
				this.EncInfo,
				this.MasterId
			};
		}
		/// <summary>
		/// Null parts are skipped, and the two texts are joined by a single space.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (this.EncInfo != null)
			{
				stringBuilder.AppendFormat("{0}", this.EncInfo);
			}
			if (this.MasterId != null)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(" ");
				}
				stringBuilder.AppendFormat("{0}", this.MasterId);
			}
			return stringBuilder.ToString();
		}
	}
}

using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
  /// <summary>
  /// Out of band data used in LE Secure Connections.
  /// </summary>
  /// <remarks>
  /// Optional when communicating with a LE Secure Connections peer.
  /// </remarks>
  public class BleGapLescOobData : IEncodable
  {
    /// <summary>
    /// Device Address. Can be either the pairing device's own or the peer device's.
    /// </summary>
    public BleGapAddress Address
    {
      get;
      private set;
    }

    /// <summary>
    /// 128-bit random number.
    /// </summary>
    public byte[] Random
    {
      get;
      set;
    }
    /// <summary>
    /// 128-bit confirm value.
    /// </summary>
    public byte[] Confirm
    {
      get;
      set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapLescOobData"/> class.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="offset">Offset.</param>
    public BleGapLescOobData(byte[] data, ref int offset)
    {
      // The layout is address, then 16 random bytes, then 16 confirm bytes; Encode writes them in
      // the same order.
      Address = new BleGapAddress(data, ref offset);
      // Random and Confirm have public setters, so after parsing they may hold arrays of any
      // length.
      Random = new byte[16];
      Array.Copy(data, offset, Random, 0, 16);
      offset = offset + 16;

      Confirm = new byte[16];
      Array.Copy(data, offset, Confirm, 0, 16);
      offset = offset + 16;
    }
    #endregion

    #region Encode - IEncodable related

    /// <summary>
    /// Encodes all parameters into a byte array, according to the bluetooth standard.
    /// </summary>
    /// <returns>
    /// A byte array containing all parameters, encoded according to the bluetooth standard.
    /// </returns>
    public DataBlock Encode()
    {
      // The field order must match the parsing constructor so a parsed value encodes back to the
      // same layout.
      return new DataBlock
      {
        Address,
        Random,
        Confirm
      };
    }
    #endregion
  }
}

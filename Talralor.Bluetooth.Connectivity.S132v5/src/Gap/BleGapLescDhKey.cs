using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// LESC Diffie-Hellman Key.
  /// </summary>
  public class BleGapLescDhKey : IEncodable
  {
    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// <value>
    /// The key.
    /// </value>
    public byte[] Data
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapLescDhKey" /> class.
    /// </summary>
    /// <param name="data">The key.</param>
    /// <exception cref="System.ArgumentNullException">Key</exception>
    /// <exception cref="System.ArgumentException">Key must be an array of 32 bytes</exception>
    public BleGapLescDhKey(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      // Only exactly 32 bytes are accepted; the copy keeps the key separate from the caller's
      // array.
      if (data.Length != 32)
      {
        throw new ArgumentException("Key must be an array of 32 bytes", "data");
      }
      Data = new byte[32];
      Array.Copy(data, 0, Data, 0, 32);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapLescDhKey" /> class.
    /// </summary>
    /// <param name="data">The key.</param>
    /// <param name="offset">The offset.</param>
    public BleGapLescDhKey(byte[] data, ref int offset)
    {
      Data = new byte[32];
      // Consumes a fixed 32 bytes and advances offset by 32.
      Array.Copy(data, offset, Data, 0, 32);
      offset = offset + 32;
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
      return new DataBlock
      {
        Data
      };
    }
    #endregion
  }
}

using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// LESC P-256 Diffie-Hellman Public Key.
  /// </summary>
  public class BleGapLescP256Pk : IEncodable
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
    /// Initializes a new instance of the <see cref="BleGapLescP256Pk"/> class.
    /// </summary>
    public BleGapLescP256Pk()
    {
      // 64 bytes hold the full public key; this constructor leaves all of them zero.
      Data = new byte[64];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapLescP256Pk" /> class.
    /// </summary>
    /// <param name="data">The key.</param>
    /// <exception cref="System.ArgumentNullException">Key</exception>
    /// <exception cref="System.ArgumentException">Key must be an array of 64 bytes</exception>
    public BleGapLescP256Pk(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      // Only exactly 64 bytes are accepted, and they are copied rather than referenced.
      if (data.Length != 64)
      {
        throw new ArgumentException("Key must be an array of 64 bytes", "data");
      }
      Data = new byte[64];
      Array.Copy(data, 0, Data, 0, 64);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapLescP256Pk" /> class.
    /// </summary>
    /// <param name="data">The key.</param>
    /// <param name="offset">The offset.</param>
    public BleGapLescP256Pk(byte[] data, ref int offset)
    {
      Data = new byte[64];
      // Consumes a fixed 64 bytes; the LESC DH key request relies on this to find its flag byte.
      Array.Copy(data, offset, Data, 0, 64);
      offset = offset + 64;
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

using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
  /// <summary>
  /// Resolving identity key.
  /// </summary>
  public class BleGapIrk : IEncodable
  {
    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    /// <value>
    /// The data.
    /// </value>
    public byte[] Data
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIrk"/> class.
    /// </summary>
    public BleGapIrk()
    {
      // 16 bytes is the fixed IRK length; this constructor starts the key as all zero bytes.
      Data = new byte[16];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIrk"/> class.
    /// </summary>
    /// <param name="source">The source.</param>
    public BleGapIrk(BleGapIrk source)
    {
      // A source with null data gives a copy whose Data is null, which ToString prints as "-".
      if (source.Data != null)
      {
        Data = new byte[16];
        // Exactly 16 bytes are copied, so a shorter source array throws.
        Array.Copy(source.Data, Data, 16);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIrk" /> class.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <exception cref="System.ArgumentNullException">data</exception>
    /// <exception cref="System.ArgumentException">IRK must be an array of 16 bytes</exception>
    public BleGapIrk(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      // Only exactly 16 bytes are accepted; the input is copied so later changes by the caller do
      // not affect this key.
      if (data.Length != 16)
      {
        throw new ArgumentException("IRK must be an array of 16 bytes", "data");
      }
      Data = new byte[16];
      Array.Copy(data, 0, Data, 0, 16);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIrk" /> class.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapIrk(byte[] data, ref int offset)
    {
      Data = new byte[16];
      // Consumes a fixed 16 bytes and moves the offset by 16.
      Array.Copy(data, offset, Data, 0, 16);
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
      return new DataBlock
      {
        Data
      };
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    public override string ToString()
    {
      StringBuilder info = new StringBuilder();
      // Prints hex with a 0x prefix, or "-" when Data is null.
      info.AppendFormat("{0}", Data != null ? "0x" + Talralor.DotNETLibrary.Utility.BinaryString.ToString(Data) : "-");

      return info.ToString();
    }
  }
}

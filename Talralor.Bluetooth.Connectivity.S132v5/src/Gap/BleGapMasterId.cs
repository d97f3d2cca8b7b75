using System;
using System.Security.Cryptography;
using System.Text;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Master ID.
  /// </summary>
    public class BleGapMasterId : IEncodable
  {
    /// <summary>
    /// Gets or sets the ediv.
    /// </summary>
    /// <value>
    /// The ediv.
    /// </value>
    public ushort Ediv
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets or sets the rand.
    /// </summary>
    /// <value>
    /// The rand.
    /// </value>
    public byte[] Rand
    {
      get;
      private set;
    }
    public BleGapMasterId()
    {
      Ediv = 0;
      // The default has a zero ediv and eight zero rand bytes.
      Rand = new byte[8];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapMasterId"/> class.
    /// </summary>
    /// <param name="source">The source.</param>
    public BleGapMasterId(BleGapMasterId source)
    {
      Ediv = source.Ediv;
      // A null source Rand is kept as null in the copy, and a null source throws.
      if (source.Rand != null)
      {
        Rand = new byte[8];
        Array.Copy(source.Rand, Rand, 8);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapMasterId" /> class.
    /// </summary>
    /// <param name="ediv">The ediv.</param>
    public BleGapMasterId(ushort ediv)
    {
      Ediv = ediv;
      Rand = new byte[8];
      // Rand is filled from the cryptographic random generator, so every instance built this way
      // gets new bytes.
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(Rand);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapMasterId" /> class.
    /// </summary>
    /// <param name="ediv">The ediv.</param>
    /// <param name="rand">The rand.</param>
    public BleGapMasterId(ushort ediv, byte[] rand)
    {
      Ediv = ediv;
      Rand = new byte[8];
      // Only the first 8 bytes are copied; a shorter or null array throws.
      Array.Copy(rand, Rand, 8);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapMasterId" /> class.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapMasterId(byte[] data, ref int offset)
    {
      // Wire layout is a 2-byte little-endian ediv then 8 rand bytes, 10 bytes in all; for example
      // bytes 34 12 give ediv 0x1234.
      Ediv = BufferAccess.ReadUInt16LittleEndian(data, offset);
      Rand = new byte[8];
      Array.Copy(data, offset + 2, Rand, 0, 8);
      offset = offset + 10;
    }

    #region Encode - IEncodable related

    /// <summary>
    /// Encodes all parameters into a byte array, according to the bluetooth standard.
    /// </summary>
    /// <returns>
    /// A byte array containing all parameters, encoded according to the bluetooth standard.
    /// </returns>
    public DataBlock Encode()
    {
      // Ediv comes before Rand, matching the parse order.
      return new DataBlock
      {
        Ediv,
        Rand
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
      // Ediv is printed as four hex digits, so 0x00AB shows as 0x00AB.
      info.AppendFormat("Ediv:0x{0:X4}", Ediv);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Rand:{0}", Rand != null ? "0x" + Talralor.DotNETLibrary.Utility.BinaryString.ToString(Rand) : "-");

      return info.ToString();
    }
  }
}

using System;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Identity key, consisting of the identity address and the identity resolving key.
  /// </summary>
  public class BleGapIdKey : IEncodable
  {
    /// <summary>
    /// Gets or sets the id address information.
    /// </summary>
    /// <value>
    /// The id address information.
    /// </value>
    public BleGapAddress IdAddrInfo
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets or sets the id information.
    /// </summary>
    /// <value>
    /// The id information.
    /// </value>
    public BleGapIrk IdInfo
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIdKey"/> class.
    /// </summary>
    public BleGapIdKey()
    {
      // By default the address is a public type with six zero bytes and an all-zero 16-byte IRK.
      IdAddrInfo = new BleGapAddress(BluetoothAddressType.PublicAddress, new byte[6], Endianness.Little);
      IdInfo = new BleGapIrk();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIdKey"/> class.
    /// </summary>
    /// <param name="source">The source.</param>
    public BleGapIdKey(BleGapIdKey source)
    {
      // Deep copy, so the new key shares no byte arrays with the source; a null address in the
      // source stays null.
      byte[] addrBytes = null;
      if (source.IdAddrInfo.GetAddress(Endianness.Little) != null)
      {
        addrBytes = new byte[source.IdAddrInfo.GetAddress(Endianness.Little).Length];
        Array.Copy(source.IdAddrInfo.GetAddress(Endianness.Little), addrBytes, addrBytes.Length);
      }
      IdAddrInfo = new BleGapAddress(source.IdAddrInfo.Type, addrBytes, Endianness.Little);
      // A null source throws here when its members are read.
      IdInfo = new BleGapIrk(source.IdInfo);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIdKey" /> class.
    /// </summary>
    /// <param name="idAddrInfo">The id address information.</param>
    /// <param name="idInfo">The id information.</param>
    /// <exception cref="System.ArgumentNullException">
    /// idAddrInfo
    /// or
    /// idInfo
    /// </exception>
    public BleGapIdKey(BleGapAddress idAddrInfo, BleGapIrk idInfo)
    {
      // The cast to object makes this a reference null check that skips any equality operator
      // overload on the address type.
      if ((object)idAddrInfo == null)
      {
        throw new ArgumentNullException("idAddrInfo");
      }
      if (idInfo == null)
      {
        throw new ArgumentNullException("idInfo");
      }
      // References are stored, not copied, so the caller's objects stay shared with this key.
      IdAddrInfo = idAddrInfo;
      IdInfo = idInfo;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapIdKey" /> class.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapIdKey(byte[] data, ref int offset)
    {
      // On the wire the IRK comes first, then the address; Encode keeps the same order so encoding
      // and parsing match.
      IdInfo = new BleGapIrk(data, ref offset);
      IdAddrInfo = new BleGapAddress(data, ref offset);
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
      // The order must match the parsing constructor: 16 IRK bytes, then the address.
      return new DataBlock
      {
        IdInfo,
        IdAddrInfo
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
      // Either part may be left out; with both present they are joined by a single space.
      if ((object)IdAddrInfo != null)
      {
        info.AppendFormat("Address:{0}", IdAddrInfo);
      }
      if (IdInfo != null)
      {
        if (info.Length > 0)
        {
          info.Append(" ");
        }
        info.AppendFormat("IRK:{0}", IdInfo);
      }

      return info.ToString();
    }
  }
}

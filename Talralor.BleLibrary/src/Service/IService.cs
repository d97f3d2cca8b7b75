/*
 * A service as returned by IPeripheral.DiscoverServices: its Uuid, its characteristics, and lookup
 * by string or Uuid.
 */
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;

namespace Talralor.BleLibrary.Service
{

    public interface IService : IDisposable
    {
        Uuid Uuid { get; }

        IEnumerable<ICharacteristic> Characteristics { get; }

        ILog Log { get; }

        ICharacteristic GetCharacteristic(string uuid);

        ICharacteristic GetCharacteristic(Uuid uuid);
    }
}

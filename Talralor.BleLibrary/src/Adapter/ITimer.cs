using System;

namespace Talralor.BleLibrary.Adapter
{
    /// <summary>
    /// A timer made by IAdapter.CreateTimer; disposing it stops further callbacks.
    /// </summary>
    public interface ITimer : IDisposable
    {
    }
}

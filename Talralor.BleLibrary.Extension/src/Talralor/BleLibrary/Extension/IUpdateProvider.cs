/*
 * Applies an update to a peripheral from source and options objects that are not typed.
 */
using Talralor.BleLibrary.Remote;
using System.Threading;

namespace Talralor.BleLibrary.Extension
{    
    public interface IUpdateProvider
    {
        void Update(IPeripheral peripheral, object source, object options, CancellationToken token = default(CancellationToken));
    }
}

/*
 * Contract for running a user-defined update on an enhanced peripheral, given its prior state.
 */
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Extention
{
  public interface IUpdateProvider
  {
    Task UpdateAsync(IEnhancedPeripheral peripheral, object source, object options, PeripheralState previousState);
  }
}

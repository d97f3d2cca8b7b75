/*
 * Has no fields; construction reads nothing and leaves the offset unchanged.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmDeviceReadyInd
    {
        public GapmDeviceReadyInd(byte[] data, ref int offset)
        {
        }
    }
}

/*
 * Decodes a single power level byte at the offset and advances the offset by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmDevAdvTxPowerInd
    {
        public byte PowerLvl { get; private set; }

        public GapmDevAdvTxPowerInd(byte[] data, ref int offset)
        {
            this.PowerLvl = Utility.ReadUInt8(data, offset++);
        }
    }
}

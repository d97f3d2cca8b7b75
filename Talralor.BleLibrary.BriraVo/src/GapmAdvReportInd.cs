/*
 * Decodes one advertising report after rounding the offset up to the report's alignment, and
 * leaves the offset wherever the report decoder stops.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmAdvReportInd
    {
        public AdvReport Report { get; private set; }

        public GapmAdvReportInd(byte[] data, ref int offset)
        {
            offset = ((offset + AdvReport.Alignment - 1) / AdvReport.Alignment) * AdvReport.Alignment;
            this.Report = new AdvReport(data, ref offset);
        }
    }
}

/*
 * Rounds the shared offset up to the request's alignment, then lets the GlpRacpReq constructor
 * read the request and advance the offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class GlpsRacpReqRcvInd
	{
		private GlpRacpReq racpReq;
		public GlpRacpReq RacpReq
		{
			get
			{
				return racpReq;
			}
			private set
			{
				racpReq = value;
			}
		}
		public GlpsRacpReqRcvInd(byte[] data, ref int offset)
		{
			offset = (offset + GlpRacpReq.Alignment - 1) / GlpRacpReq.Alignment * GlpRacpReq.Alignment;
			RacpReq = new GlpRacpReq(data, ref offset);
		}
	}
}

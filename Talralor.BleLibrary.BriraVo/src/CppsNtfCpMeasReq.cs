/*
 * Wraps a CppCpMeas and encodes it as the entire request, after any zero padding needed to reach
 * CppCpMeas.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsNtfCpMeasReq : IEncodable
    {        
        private CppCpMeas parameters;                
        public CppCpMeas Parameters
        {
            get { return parameters; }
            private set { parameters = value; }
        }
                
        public CppsNtfCpMeasReq(CppCpMeas parameters)
        {
            this.Parameters = parameters;
        }
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // Nothing has been written yet, so a count of 0 needs no padding.
            while ((bytedatablock1.Count % CppCpMeas.Alignment) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            // Calls Encode on Parameters, which therefore must be non-null.
            bytedatablock1.Add(this.Parameters.Encode());
            return bytedatablock1;
        }
}
}

/*
 * Wraps a CppCpMeas and encodes it as the whole request, preceded by any zero bytes needed to
 * reach CppCpMeas.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsGetAdvDataReq : IEncodable
    {        
        private CppCpMeas parameters;                
        public CppCpMeas Parameters
        {
            get { return parameters; }
            private set { parameters = value; }
        }
                
        public CppsGetAdvDataReq(CppCpMeas parameters)
        {
            this.Parameters = parameters;
        }
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // The block is empty, and a count of 0 is already a multiple of the alignment.
            while ((bytedatablock1.Count % CppCpMeas.Alignment) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            // Parameters must be non-null, since its Encode is called here.
            bytedatablock1.Add(this.Parameters.Encode());
            return bytedatablock1;
        }
}
}

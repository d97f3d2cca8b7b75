/*
 * Wraps a CppCpVector and encodes it as the entire request, after any zero bytes needed to reach
 * CppCpVector.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsNtfCpVectorReq : IEncodable
    {        
        private CppCpVector parameters;                
        public CppCpVector Parameters
        {
            get { return parameters; }
            private set { parameters = value; }
        }
                
        public CppsNtfCpVectorReq(CppCpVector parameters)
        {
            this.Parameters = parameters;
        }
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // The block is still empty, so a count of 0 is already aligned.
            while ((bytedatablock1.Count % CppCpVector.Alignment) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            // Parameters is dereferenced here and must be non-null.
            bytedatablock1.Add(this.Parameters.Encode());
            return bytedatablock1;
        }
}
}

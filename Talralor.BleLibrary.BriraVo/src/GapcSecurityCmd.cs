/*
 * Encodes a default security level command as two bytes, the operation followed by the
 * authentication requirement.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Command to configure the default security level
    /// </summary>
    public class GapcSecurityCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }
        public GapAuth Auth { get; private set; }


        public GapcSecurityCmd(GapcOperation operation, GapAuth auth)
        {
            Operation = operation;
 Auth = auth;
        }
        

        /// <summary>
        /// Both enums are narrowed to their low byte with no padding between them.
        /// </summary>
        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte)(int)Operation);
            b.Add((byte)(int)Auth);
            return b;
        }
    }
}

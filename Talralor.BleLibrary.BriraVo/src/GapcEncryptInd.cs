/*
 * Decodes one byte, cast to GapAuth, as the auth value of an encrypt indication and advances the
 * offset by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcEncryptInd
    {
        private GapAuth mAuth;

        public GapAuth Auth 
        {
            get
            {
                return mAuth;
            }

            private set
            {
                mAuth = value;
            }
        }

        public GapcEncryptInd(byte[] data, ref int offset)
        {
            this.Auth = (GapAuth)Utility.ReadUInt8(data, offset++);
        }
    }
}

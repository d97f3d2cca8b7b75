namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent when specifying the default security level for a connection.
    /// </summary>
    public class GapcSecurityInd
    {
        public GapAuth Auth { get; private set; }


        public GapcSecurityInd(byte[] data, ref int offset)
        {
            // Reads one byte and advances offset by one.
            Auth = (GapAuth)Utility.ReadUInt8( data, offset++);
        }
    }
}

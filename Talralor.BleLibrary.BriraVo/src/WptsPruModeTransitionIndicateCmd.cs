/*
 * Carries two byte fields and a BdAddr and serializes them through Encode, with no decoding
 * constructor. Encode writes the two bytes, pads to the address's alignment, then appends the
 * address's own encoding.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsPruModeTransitionIndicateCmd : IEncodable
    {
        private byte pruAlert;
        public byte PruAlert { get { return pruAlert; } private set { pruAlert = value; } }

        private byte modeTransition;
        public byte ModeTransition { get { return modeTransition; } private set { modeTransition = value; } }

        private BdAddr addr;
        public BdAddr Addr { get { return addr; } private set { addr = value; } }


        public WptsPruModeTransitionIndicateCmd
        (
            byte pruAlert, byte modeTransition, BdAddr addr
        )
        {
            this.PruAlert = pruAlert;
            this.ModeTransition = modeTransition;
            this.Addr = addr;
        }

        public DataBlock Encode() 
        {

            DataBlock block = new DataBlock();
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.pruAlert);
            while ((block.Count % 1) != 0)
            {
                block.Add((byte)0);
            }
            block.Add((byte)this.modeTransition);
            // Count is 2 at this point, so zero bytes are added only if BdAddr.Alignment does not
            // divide 2. The address then follows as its own encoded block.
            while ((block.Count % BdAddr.Alignment) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(this.addr.Encode());
            return block;
        }
    }
}

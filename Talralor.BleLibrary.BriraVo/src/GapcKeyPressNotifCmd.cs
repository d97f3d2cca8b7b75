/*
 * Encodes a key-press notification command as two consecutive bytes: the operation code, then the
 * notification type. The class has no decoding path.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcKeyPressNotifCmd : IEncodable
    {
        private GapcOperation mOperation;
        private byte mNotificationType;

        public GapcOperation Operation 
        {
            get
            {
                return mOperation;
            }

            private set
            {
                mOperation = value;
            }
        }

        public byte NotificationType 
        {
            get
            {
                return mNotificationType;
            }

            private set
            {
                mNotificationType = value;
            }
        }

        public GapcKeyPressNotifCmd(GapcOperation operation, byte notificationType)
        {
            this.Operation = operation;
            this.NotificationType = notificationType;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            block.Add((byte)Operation);
            // Count % 1 is always 0, so this loop never pads, and NotificationType follows
            // directly as the second byte.
            while (block.Count % 1 != 0)
            {
                block.Add((byte)0);
            }

            block.Add(NotificationType);
            return block;
        }
    }
}

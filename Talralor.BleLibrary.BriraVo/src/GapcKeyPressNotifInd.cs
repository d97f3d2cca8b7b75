/*
 * Decodes a key-press notification indication made of one unsigned byte, the notification type,
 * and advances the offset by one so the caller can continue reading after it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcKeyPressNotifInd
    {
        private byte mNotificationType;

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

        public GapcKeyPressNotifInd(byte[] data, ref int offset)
        {
            this.NotificationType = Utility.ReadUInt8(data, offset++);
        }
    }
}

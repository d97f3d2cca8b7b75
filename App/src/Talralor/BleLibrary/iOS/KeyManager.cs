/*
 * Declares KeyExpiredException, which carries only a message, and a static Unlock that passes the
 * key to the object returned by SessionProvider.GetSession().
 */
using System;
using App.BleOperations;

namespace Talralor.BleLibrary.iOS
{
    public class KeyExpiredException : Exception
    {
        public KeyExpiredException(string message) : base(message)
        {
        }
    }

    public abstract class KeyManager
    {
        public static void Unlock(byte[] key)
        {
            SessionProvider.GetSession().d(key);
        }
    }
}

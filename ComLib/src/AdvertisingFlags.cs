/*
 * Turns a 16-bit advertising flag word into one boolean property per bit, from bit 0 up to bit 15.
 * Update can be called again on the same instance to refresh every property in place. Both
 * construction and updating are internal, so outside code only reads the flags. ToString gives a
 * short letter form, and the event-args class carries a flags instance to handlers.
 */
namespace ComLib
{
    using System;

    public class AdvertisingFlags
    {
        public bool Connected { get; private set; }

        public bool FatalError { get; private set; }

        public bool Error { get; private set; }

        public bool Warning { get; private set; }

        public bool Info { get; private set; }

        public bool LowBattery { get; private set; }

        public bool CleaningActive { get; private set; }

        public bool Flag7 { get; private set; }

        public bool Flag8 { get; private set; }

        public bool Flag9 { get; private set; }

        public bool Flag10 { get; private set; }

        public bool Flag11 { get; private set; }

        public bool Flag12 { get; private set; }

        public bool Flag13 { get; private set; }

        public bool Flag14 { get; private set; }

        public bool Identify { get; private set; }

        /// <summary>
        /// Runs Update right away, so a new instance already reflects the word it was given.
        /// </summary>
        internal AdvertisingFlags(ushort flags)
        {
            Update(flags);
        }

        internal void Update(ushort flags)
        {
            // The counter is post-incremented after each test, so the properties take bits 0 to 15
            // in declaration order. The last test does not increment, which leaves Identify on bit
            // 15. For example, 0x0009 sets only Connected (bit 0) and Warning (bit 3).
            byte bit = 0;
            // The ushort is promoted to int, so even the bit 15 mask (0x8000) stays positive and
            // the "> 0" test holds.
            this.Connected = (flags & (1 << bit++)) > 0;
            this.FatalError = (flags & (1 << bit++)) > 0;
            this.Error = (flags & (1 << bit++)) > 0;
            this.Warning = (flags & (1 << bit++)) > 0;
            this.Info = (flags & (1 << bit++)) > 0;
            this.LowBattery = (flags & (1 << bit++)) > 0;
            this.CleaningActive = (flags & (1 << bit++)) > 0;
            this.Flag7 = (flags & (1 << bit++)) > 0;
            this.Flag8 = (flags & (1 << bit++)) > 0;
            this.Flag9 = (flags & (1 << bit++)) > 0;
            this.Flag10 = (flags & (1 << bit++)) > 0;
            this.Flag11 = (flags & (1 << bit++)) > 0;
            this.Flag12 = (flags & (1 << bit++)) > 0;
            this.Flag13 = (flags & (1 << bit++)) > 0;
            this.Flag14 = (flags & (1 << bit++)) > 0;
            this.Identify = (flags & (1 << bit)) > 0;
        }

        /// <summary>
        /// Letters follow bit order and the result is empty when no bit is set. For example, 0x0009
        /// gives "CW".
        /// </summary>
        public override string ToString()
        {
            return (this.Connected ? "C" : "")
                + (this.FatalError ? "F" : "")
                + (this.Error ? "E" : "")
                + (this.Warning ? "W" : "")
                + (this.Info ? "I" : "")
                + (this.LowBattery ? "B" : "")
                + (this.CleaningActive ? "c" : "")
                + (this.Flag7 ? "7" : "")
                + (this.Flag8 ? "8" : "")
                + (this.Flag9 ? "9" : "")
                + (this.Flag10 ? "a" : "")
                + (this.Flag11 ? "b" : "")
                + (this.Flag12 ? "c" : "")
                + (this.Flag13 ? "d" : "")
                + (this.Flag14 ? "e" : "")
                + (this.Identify ? "i" : "");
        }
    }

    public class AdvertisingFlagsChangedEventArgs : EventArgs
    {
        public AdvertisingFlags Flags { get; }

        /// <summary>
        /// Stores the given instance itself rather than a snapshot of its bits.
        /// </summary>
        public AdvertisingFlagsChangedEventArgs(AdvertisingFlags flags)
        {
            this.Flags = flags;
        }
    }
}

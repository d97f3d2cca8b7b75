using System;
using ComLib.DataPoint;

namespace ComLib
{
    /// <summary>
    /// Definition of a data point as the product's inventory reports it. Access follows
    /// <see cref="Behavior"/>: Info and Status are read-only (Status also notifies), Command and
    /// CommandLocked are write-only, Nvm and Protected are read and written, and Protected and
    /// CommandLocked need the product to be unlocked.
    /// </summary>
    public class DataPointDefinition : IDataPointDefinition
    {
        public DpId ParameterId { get; set; }

        public int NoOfInstances { get; set; }

        public int Version { get; set; }

        public Type Type { get; set; }

        public int Min { get; set; }

        public int Max { get; set; }

        public DpBehavior Behavior { get; set; }

        public bool IsProtected => Behavior == DpBehavior.Protected || Behavior == DpBehavior.CommandLocked;

        public bool IsWritable => IsCommand || Behavior == DpBehavior.Nvm || Behavior == DpBehavior.Protected;

        public bool IsReadable => !IsCommand;

        public bool IsNotifiable => Behavior == DpBehavior.Status;

        public bool IsCommand => Behavior == DpBehavior.Command || Behavior == DpBehavior.CommandLocked;

        public void CheckRange(uint value)
        {
            CheckRange((long)value);
        }

        public void CheckRange(int value)
        {
            CheckRange((long)value);
        }

        /// <summary>
        /// For strings, <see cref="Min"/> and <see cref="Max"/> bound the length.
        /// </summary>
        public void CheckRange(string value)
        {
            CheckRange((long)(value ?? "").Length);
        }

        private void CheckRange(long value)
        {
            if (value < Min || value > Max)
                throw new ArgumentOutOfRangeException(nameof(value), value, string.Format("{0} allows {1} to {2}", ParameterId, Min, Max));
        }

        public override string ToString()
        {
            return string.Format("{0} v{1} {2} x{3} [{4}..{5}] {6}", ParameterId, Version, Type?.Name, NoOfInstances, Min, Max, Behavior);
        }
    }
}

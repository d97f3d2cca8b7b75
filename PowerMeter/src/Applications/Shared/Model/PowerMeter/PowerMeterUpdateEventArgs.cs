using System;

namespace Applications.Shared.Model.PowerMeter
{
    /// <summary>
    /// Class to hold the event args for PowerMeter updates.
    /// </summary>
    public class PowerMeterUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The field is set only in the constructor, so no handler can change the level that other
        /// handlers of the same event see.
        /// </summary>
        private readonly decimal level;

        /// <summary>
        /// Property to get the power level in mW.
        /// </summary>
        public decimal Level => this.level;

        /// <summary>
        /// Construtor to create the object.
        /// </summary>
        /// <param name="level">Passed in power level.</param>
        public PowerMeterUpdateEventArgs(decimal level)
        {
            this.level = level;
        }
    }
}

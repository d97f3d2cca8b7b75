using System;

namespace SensitivityTest.Model
{
    /// <summary>
    /// EventArgs for test updates.
    /// </summary>
    public class TestUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the setup.
        /// </summary>
        /// <value>The setup.</value>
        public TestSetup Setup { get; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; }

        /// <summary>
        /// Gets the per.
        /// </summary>
        /// <value>The per.</value>
        public double Per { get; }

        /// <summary>
        /// One progress report tied to Setup. All values are fixed at construction, so handlers
        /// always see a matching count and error rate.
        /// </summary>
        public TestUpdateEventArgs(TestSetup setup, int count, double per)
        {
            Setup = setup;
            Count = count;
            Per = per;
        }
    }
}

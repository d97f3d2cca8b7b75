/*
 * Event argument type for test completion; it carries no data.
 */
using System;

namespace SensitivityTest.Model
{
    public class TestCompleteEventArgs : EventArgs
    {
        public TestCompleteEventArgs() { }
    }
}

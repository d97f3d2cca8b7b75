/*
 * Event data carrying one name string, set once in the constructor and read-only afterwards;
 * ManagedPeripheral passes the newly stored name when raising NameUpdated.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
    public class NameUpdatedEventArgs : EventArgs
    {
        #region Fields

        private string name;

        #endregion

        #region Properties

        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        #endregion

        #region Constructors

        public NameUpdatedEventArgs(string name)
        {
            this.Name = name;
        }

        #endregion
    }
}

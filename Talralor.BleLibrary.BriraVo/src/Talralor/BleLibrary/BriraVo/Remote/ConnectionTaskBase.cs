/*
 * Holds the central and the peripheral that each connection-bound task works against. Both are set
 * once in the constructor and read by derived tasks through public properties. Derived tasks use
 * Central to reach the dongle, and Connection for the link state, the handle and the log.
 */
namespace Talralor.BleLibrary.BriraVo.Remote
{
    #region Using Directives


    using Talralor.BleLibrary.BriraVo.Driver;
    using Talralor.BleLibrary.BriraVo.Driver.Ceva;
    using Talralor.BleLibrary.BriraVo.Local;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;

    #endregion Using Directives

    internal abstract class ConnectionTaskBase : TaskBase
    {
        #region Fields, incl. Properties

        private Peripheral connection;

        private Talralor.BleLibrary.BriraVo.Local.Central central;

        public Peripheral Connection
        {
            get
            {
                return connection;
            }

            private set
            {
                connection = value;
            }
        }

        public Talralor.BleLibrary.BriraVo.Local.Central Central
        {
            get
            {
                return central;
            }

            private set
            {
                central = value;
            }
        }

        /// <summary>
        /// Gets a log for loggin related to this connection. 
        /// </summary>
        protected ILog Log
        {
            get
            {
                // Uses the peripheral's own log, so entries from all tasks on one peripheral end
                // up in the same place.
                return this.Connection.Log;
            }
        }

        #endregion Fields, incl. Properties

        #region Constructors, incl. Builders/Factories

        /// <summary>
        /// Both values stay fixed for the task's lifetime, because the setters are private and only
        /// called here.
        /// </summary>
        internal ConnectionTaskBase(Talralor.BleLibrary.BriraVo.Local.Central central, Peripheral connection)
        {
            this.Central = central;
            this.Connection = connection;
        }

        #endregion Constructors, incl. Builders/Factories
    }
}

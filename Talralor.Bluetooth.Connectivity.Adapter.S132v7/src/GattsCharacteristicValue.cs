namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using Talralor.Bluetooth.Adapter;
    using Talralor.Bluetooth.Core;
    using Talralor.Bluetooth.Core.Gatt;
    using Talralor.Bluetooth.Connectivity.S132v7;
    using Talralor.DotNETLibrary.Utility;
    using System;

    /// <summary>
    /// CharacteristicValue
    /// </summary>
    internal class GattsCharacteristicValue
    {
        /// <summary>
        /// The handle value
        /// </summary>
        private ushort handleValue;

        /// <summary>
        /// The UUID
        /// </summary>
        private readonly Uuid uuid;

        /// <summary>
        /// The value
        /// </summary>
        private byte[] value;

        /// <summary>
        /// The properties
        /// </summary>
        private readonly CharacteristicProperties properties;

        /// <summary>
        /// The security read
        /// </summary>
        private readonly ConnectionSecurity security_read;

        /// <summary>
        /// The security write
        /// </summary>
        private readonly ConnectionSecurity security_write;

        /// <summary>
        /// Occurs when the characteristic value has been written.
        /// </summary>
        public event EventHandler<CharacteristicWriteEventArgs> Written;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattsCharacteristicValue" /> class.
        /// </summary>
        /// <param name="hValue">The h value.</param>
        /// <param name="uuid">The UUID.</param>
        /// <param name="value">The value.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="securityr">The r.</param>
        /// <param name="securityw">The w.</param>
        public GattsCharacteristicValue(ushort hValue, Uuid uuid, byte[] value, CharacteristicProperties properties, ConnectionSecurity securityr, ConnectionSecurity securityw)
        {
            // Starting with an empty delegate keeps Written non-null, so WriteValue can raise it
            // without a null check.
            this.Written = delegate
            {
            };

            this.HandleValue = hValue;
            this.uuid = uuid;
            this.Value = value;
            this.properties = properties;
            this.security_read = securityr;
            this.security_write = securityw;
        }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>
        /// The handle.
        /// </value>
        public ushort HandleValue
        {
            get
            {
                return this.handleValue;
            }

            private set
            {
                this.handleValue = value;
            }
        }

        /// <summary>
        /// Gets the UUID.
        /// </summary>
        /// <value>
        /// The UUID.
        /// </value>
        public Uuid CharacteristicUuid
        {
            get
            {
                return this.uuid;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public byte[] Value
        {
            get
            {
                return this.value;
            }

            internal set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public CharacteristicProperties Properties
        {
            get
            {
                return this.properties;
            }
        }

        /// <summary>
        /// Gets the security_read
        /// </summary>
        /// <value>The security read.</value>
        public ConnectionSecurity SecurityRead
        {
            get
            {
                return this.security_read;
            }
        }

        /// <summary>
        /// Gets the security_write
        /// </summary>
        /// <value>The security write.</value>
        public ConnectionSecurity WriteSecurity
        {
            get
            {
                return this.security_write;
            }
        }

        /// <summary>
        /// Updates the handle value.
        /// </summary>
        /// <param name="val">The value.</param>
        public void SetHandle(ushort val)
        {
            this.HandleValue = val;
        }

        /// <summary>
        /// Updates the characteristic value.
        /// </summary>
        /// <param name="writeType">Type of the write.</param>
        /// <param name="value">The value.</param>
        public void WriteValue(WriteType writeType, byte[] value)
        {
            // The array is stored as given, not copied, and the same array is passed to
            // subscribers, so a change made through either one is seen by the other.
            this.Value = value;

            // Trigger event.
            this.Written(this, new CharacteristicWriteEventArgs(writeType, value));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Value comes straight from the constructor argument or a write and is not checked for
            // null here.
            return string.Format("Handle:{0} UUID:{1} Data:0x{2}", this.HandleValue, this.CharacteristicUuid, BinaryString.ToString(this.Value));
        }
    }
}

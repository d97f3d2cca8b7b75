using System;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Adapter
{
    /// <summary>
    /// This class will represents Att Value.
    /// </summary>
    internal class GattCharacteristic
    {
        /// <summary>
        /// Represents the Attribute Handle of the Characteristic Value.
        /// </summary>
        private ushort handle;

        /// <summary>
        /// Represents the UUID of Characteristic Value.
        /// </summary>
        private readonly Uuid uuid;

        /// <summary>
        /// Represents the Attribute Value of the Characteristic Value.
        /// </summary>
        private byte[] value;

        /// <summary>
        /// Represents the Properties of the Characteristic Value.
        /// </summary>
        private readonly CharacteristicProperties properties;

        /// <summary>
        /// Represents the read security of the Characteristic Value.
        /// </summary>
        private readonly ConnectionSecurity readSecurity;

        /// <summary>
        /// Represents the write security of the Characteristic Value.
        /// </summary>
        private readonly ConnectionSecurity writeSecurity;

        /// <summary>
        /// A reference to Attribute Handle of the Characteristic Value.
        /// </summary>
        public ushort Handle
        {
            get
            {
                return handle;
            }
            // The handle is reassigned each time the table is rebuilt, through SetHandle.
            private set
            {
                handle = value;
            }
        }

        /// <summary>
        /// A reference to UUID of the Characteristic Value.
        /// </summary>
        public Uuid Uuid
        {
            get
            {
                return uuid;
            }
        }

        /// <summary>
        /// A reference to Attribute Value of the Characteristic Value.
        /// </summary>
        public byte[] Value
        {
            get
            {
                return value;
            }
            // Value holds the caller's array itself, with no copy, so a later change to that array
            // also changes what is served.
            internal set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// A reference to Properties of the Characteristic Value.
        /// </summary>
        public CharacteristicProperties Properties
        {
            get
            {
                return properties;
            }
        }

        /// <summary>
        /// A reference to Read Security of the Characteristic Value.
        /// </summary>
        public ConnectionSecurity ReadSecurity
        {
            get
            {
                return readSecurity;
            }
        }

        /// <summary>
        /// A reference to Write Security of the Characteristic Value.
        /// </summary>
        public ConnectionSecurity WriteSecurity
        {
            get
            {
                return writeSecurity;
            }
        }

        /// <summary>
        /// This event will handle when the Characteristic Value is written.
        /// </summary>
        public event EventHandler<CharacteristicWrittenEventArgs> Written;

        /// <summary>
        /// This constructor will create a new Att Value.
        /// </summary>
        /// <param name="handle">The attribute handle of Att Value.</param>
        /// <param name="uuid">The UUID of Att Value.</param>
        /// <param name="value">The attribute value of Att Value.</param>
        /// <param name="properties">The Properties of Att Value.</param>
        /// <param name="readSecurity">The Read Security of Att Value.</param>
        /// <param name="writeSecurity">The Write Security of Att Value.</param>
        public GattCharacteristic(ushort handle, Uuid uuid, byte[] value, CharacteristicProperties properties, ConnectionSecurity readSecurity, ConnectionSecurity writeSecurity)
        {
            // An empty handler means Written can be raised without a null check when nobody has
            // subscribed.
            Written = delegate
            {
            };
            Handle = handle;
            this.uuid = uuid;
            Value = value;
            this.properties = properties;
            this.readSecurity = readSecurity;
            this.writeSecurity = writeSecurity;
        }

        /// <summary>
        /// This method will set a new Attribute Handle.
        /// </summary>
        /// <param name="handle">The new Attribute Handle</param>
        public void SetHandle(ushort handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// This method will write Att Value.
        /// </summary>
        /// <param name="writeType">The type of writing att value.</param>
        /// <param name="value">The new value that will be assigned to value of Att Value.</param>
        public void Write(WriteType writeType, byte[] value)
        {
            // Any data is stored without a length check; the next read returns the new value.
            Value = value;
            // Subscribers receive the same array that was stored, so a change by one of them
            // alters the stored value.
            Written(this, new CharacteristicWrittenEventArgs(writeType, value));
        }

        /// <summary>
        /// This method will format the Att Value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Value must not be null here, because it is formatted directly.
            return string.Format("Handle:{0} UUID:{1} Data:0x{2}", Handle, Uuid, BinaryString.ToString(Value));
        }
    }
}

using System;

// ReSharper disable CheckNamespace
namespace Talralor.BleLibrary.Extention
// ReSharper restore CheckNamespace
{
    /// <summary>
    ///     Event arguments for the <see cref="BleCentral.IsConnectableUpdated" /> event.
    /// </summary>
    public class IsConnectableUpdatedEventArgs : EventArgs
    {
        /// <summary>
        ///     Gets a value indicating if the peripheral is connectable;
        /// </summary>
        public bool IsConnectable { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="IsConnectableUpdatedEventArgs" /> class.
        /// </summary>
        /// <param name="isConnectable">A value indicating if the peripheral is connectable.</param>
        public IsConnectableUpdatedEventArgs(bool isConnectable)
        {
            // The value is set once here and the setter is private. Handlers therefore see the
            // connectable state captured when the event was raised, not any later change.
            IsConnectable = isConnectable;
        }
    }
}

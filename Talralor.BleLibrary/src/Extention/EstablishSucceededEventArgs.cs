using System;

// ReSharper disable CheckNamespace
namespace Talralor.BleLibrary.Extention
// ReSharper restore CheckNamespace
{
    /// <summary>
    ///     Event arguments for the <see cref="BleCentral.EstablishSucceeded" /> event.
    /// </summary>
    public class EstablishSucceededEventArgs : EventArgs
    {
    }
}

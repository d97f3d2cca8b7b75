using System;

// ReSharper disable CheckNamespace
namespace Talralor.BleLibrary.Extention
// ReSharper restore CheckNamespace
{
    /// <summary>
    ///     Event arguments for the <see cref="BleCentral.EstablishStarted" /> event.
    /// </summary>
    public class EstablishStartedEventArgs : EventArgs
    {
    }
}

/*
 * Event data for StateChanged, pairing the old and new PeripheralState so handlers can react to
 * one specific transition.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class PeripheralStateChangedEventArgs : EventArgs
  {
    public PeripheralState PreviousState { get; private set; }

    /// <summary>
    /// Alias names in PeripheralState share values, so a NewState of Disconnecting compares equal
    /// to TearDownLink.
    /// </summary>
    public PeripheralState NewState { get; private set; }

    public PeripheralStateChangedEventArgs(PeripheralState previousState, PeripheralState newState)
    {
      this.PreviousState = previousState;
      this.NewState = newState;
    }
  }
}

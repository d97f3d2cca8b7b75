/*
 * Stages reported by a peripheral's State, from Idle through setup to Ready, then teardown and
 * Update.
 */
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extension
{
    public enum PeripheralState
    {
        Idle,
        EstablishLink,
        DiscoveringServices,
        Negotiations,
        Initialize,
        Ready,
        TearDownLink,
        Update
    }
}

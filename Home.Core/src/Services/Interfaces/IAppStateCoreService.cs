using Home.Core.Models;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Read-only view of the app's state, exposed as a single property.
    /// </summary>
    public interface IAppStateCoreService
    {
        /// <summary>
        /// Gets the app's state
        /// </summary>
        AppState AppState { get; }
    }
}

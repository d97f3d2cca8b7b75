using System.Threading.Tasks;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Tracking is switched asynchronously, while IsAnalyticsEnabled reports the current opt-in
    /// state synchronously.
    /// </summary>
    public interface IAnalyticsService
    {
        /// <summary>
        /// Enable or disables analytic data tracking.
        /// </summary>
        Task EnableTracking(bool enable);

        /// <summary>
        /// Gets a value indicating whether analytic data is submitted to the server.
        /// </summary>
        /// <value><c>true</c> if this instance is analytics enabled; otherwise, <c>false</c>.</value>
        bool IsAnalyticsEnabled { get; }
    }
}

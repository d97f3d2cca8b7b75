using System.Threading.Tasks;
using Helper.Models.Backend;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Helper.Interfaces
{
	/// <summary>
	/// Init is awaited before the other members, which rely on the base URL and credentials it
	/// receives.
	/// </summary>
	public interface IRestApiHelper
	{
		/// <summary>
		/// Init the the specified baseUrl, userName, password and isProfessional.
		/// </summary>
		/// <returns>The init.</returns>
		/// <param name="baseUrl">Base URL.</param>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password.</param>
		/// <param name="isProfessional">If set to <c>true</c> is professional.</param>
		Task<bool> Init(string baseUrl, string userName, string password, bool isProfessional = false);

		/// <summary>
		/// Determines if is server reachable.
		/// </summary>
		/// <returns>The server reachable.</returns>
		Task<bool> IsServerReachable();

		/// <summary>
		/// Synchronous, so it can only answer from data already loaded.
		/// </summary>
		DeviceTypeDto GetDeviceWithId(string deviceTypeId);
	}
}

/*
 * Contract for HTTP calls that each take a URL, a user name and a password. One GET is
 * deserialized to T, one GET returns the raw response, and one PUT sends content and returns T.
 * The typed calls take a caller-supplied fallback of T.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Helper.Interfaces
{
	public interface IRequestHelper
	{
        /// <summary>
        /// Gets the Json async.
        /// </summary>
        /// <returns>The json async.</returns>
        /// <param name="url">URL.</param>
        /// <param name="fallback">Fallback.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        Task<T> getJsonAsync<T> (string url,
                                 string userName,
                                 string pass,
                                 T fallback);
        /// <summary>
        /// Hands back the raw response message, leaving status checks and reading the body to the
        /// caller.
        /// </summary>
        Task<HttpResponseMessage> getAsync(string url,
                                           string userName,
                                           string pass);
		Task<T> executePut<T> (string url,
                               string userName,
                               string pass,
		                       HttpContent httpContent,
		                       T fallback);
    }
}

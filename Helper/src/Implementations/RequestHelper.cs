/*
 * Sends HTTP GET and PUT requests with Basic authentication and deserializes JSON responses into
 * typed objects. It returns a caller-supplied fallback, or null for the raw GET, when credentials
 * are empty, the call throws or the status is not successful. getJsonAsync builds on getAsync, and
 * each request gets a fresh client from GetConfiguredHTTPClient that is disposed when the call
 * ends. Exceptions are logged with the method name instead of being rethrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Helper.Extensions;
using Newtonsoft.Json;
using Helper.Interfaces;
using System.Net.Http.Headers;
using System.Text;

namespace Helper.Implementations
{
    public class RequestHelper : IRequestHelper
    {
        /// <summary>
        /// Timeout in milliseconds, so every client created here gives up after 10 seconds.
        /// </summary>
        private const int TIMEOUT = 10000;

        public async Task<T> getJsonAsync<T>(string url, string userName, string pass, T fallback)
        {
            // The fallback survives unchanged on empty credentials, a null or unsuccessful
            // response, or any exception, including JSON parse errors.
            T result = fallback;
            if (string.IsNullOrEmpty(userName) || 
                string.IsNullOrEmpty(pass))
            {
                return result;
            }
            
            try
            {
                using (HttpResponseMessage response = await getAsync(url, userName, pass)){
                    // getAsync returns null after catching its own exception, so this check sends
                    // that case to the fallback instead of throwing.
                    if (null != response && response.IsSuccessStatusCode)
                    {
                        using (HttpContent content = response.Content){
                            result = JsonConvert.DeserializeObject<T>(
                                 await content.ReadAsStringAsync()
                            );
                        }
                    }
                }
                
                
            }
            catch (Exception e)
            {
                this.Log(e.Message, "getJsonAsync");
            }
            return result;
        }
        
         public async Task<HttpResponseMessage> getAsync(string url, string userName, string pass)
        {
            HttpResponseMessage result = null;
            if (string.IsNullOrEmpty(userName) || 
                string.IsNullOrEmpty(pass))
            {
                return result;
            }
            
            try
            {
                // GetAsync buffers the body by default, so the returned response is still readable
                // after this client is disposed; the caller owns the response.
                using (HttpClient client = GetConfiguredHTTPClient(userName, pass)){
                    result = await client.GetAsync(url);
                }
            }
            catch (Exception e)
            {
                this.Log(e.Message, "getAsync");
            }
            return result;
        }
        
        public async Task<T> executePut<T>(string url, string userName, string pass, HttpContent httpContent, T fallback)
        {
            T result = fallback;
            if (string.IsNullOrEmpty(userName) || 
               string.IsNullOrEmpty(pass))
            {
               return result;
            }
            
           try
           {
               using (HttpClient httpClient = GetConfiguredHTTPClient(userName, pass))
               using (HttpResponseMessage httpResponseMessage = await httpClient.PutAsync(url, httpContent)){
                        
                    // No null check is needed here because PutAsync either returns a response or
                    // throws into the catch below.
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        using (HttpContent content = httpResponseMessage.Content){
                            result = JsonConvert.DeserializeObject<T>(
                                await content.ReadAsStringAsync()
                            );
                        }
                    }
               }
           }
           catch (Exception e)
           {
            this.Log(e.Message, "executePut");
           }
            return result;
        }
        
        private HttpClient GetConfiguredHTTPClient(string basicAuthUsername, string basicAuthPassword){
            //Create HttpClient.
            var httpClient = new HttpClient();

            //Set basic authentication.
            httpClient.Timeout = TimeSpan.FromMilliseconds(TIMEOUT);
            // Encodes the credentials as "user:pass" in UTF-8 and then Base64, e.g. "a:b" becomes
            // "YTpi".
            byte[] bytes = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", basicAuthUsername, basicAuthPassword));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(bytes));
            return httpClient;
        }
        
    }
}

/*
 * Logs in to a REST API with a base URL and credentials, loads the API's link document and then a
 * list of device types, and answers later queries from that cached state. Init must succeed first,
 * because IsServerReachable needs the link document and GetDeviceWithId needs the cached
 * device-type list. The credentials that Init stores are reused for every later request through
 * the injected request helper.
 */
using Helper.Extensions;
using Helper.Implementations;
using Helper.Interfaces;
using Helper.Models.Backend;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System;

namespace Helper.Implementations
{
    public class RestApiHelper : IRestApiHelper
    {
        private IRequestHelper _requestHelper;

        private string _baseUrl;
        private string _userName;
        private string _password;

        /// <summary>
        /// Becomes true only after a load in which the link document and every device type were
        /// valid, and it also blocks any further load.
        /// </summary>
        private bool _linksAvailable;
        private ApiDto _apiDto;
        private List<DeviceTypeDto> _deviceTypeDtos;

        public RestApiHelper(IRequestHelper requestHelper)
        {
            _requestHelper = requestHelper;
            _linksAvailable = false;
        }

        public async Task<bool> Init(string baseUrl, string userName, string password, bool isProfessional = false)
        {
            // After a successful load, a later call skips this branch, logs the message and
            // returns true without reading the new arguments.
            if (!_linksAvailable && !string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
            {
                _baseUrl = baseUrl;
                _userName = userName;
                _password = password;
                // The credentials are stored before loading because updateLinks and the request
                // methods read them from the fields.
                _linksAvailable = await updateLinks(isProfessional);
            }
            else
            {
                this.Log("LoginData was invalid!");
            }

            return _linksAvailable;
        }

        public async Task<bool> IsServerReachable()
        {
            bool res = false;

            if (_apiDto != null && _apiDto.IsValid)
            {
                // executeGet returns null when no credentials are stored, which leaves the result
                // false, and any non-success status also gives false.
                HttpResponseMessage response = await executeGet(_apiDto.IsAvailableUrl);
                if (response != null)
                {
                    res = response.IsSuccessStatusCode;
                }
            }
            else
            {
                this.Log("_apiDto was null or not valid!");
            }

            return res;
        }


        public DeviceTypeDto GetDeviceWithId(string deviceTypeId)
        {
            DeviceTypeDto dto = null;

            if (!string.IsNullOrEmpty(deviceTypeId) && _deviceTypeDtos != null)
            {
                // The comparison is exact and case-sensitive, and the first match wins. The result
                // is null before a successful Init or when no entry matches.
                dto = _deviceTypeDtos.FirstOrDefault(dto2 => deviceTypeId.Equals(dto2.DeviceTypeId));
            }

            return dto;
        }


        private async Task<bool> updateLinks(bool isProfessional)
        {
            bool areLinksAvailable = false;

            _apiDto = await _requestHelper.getJsonAsync<ApiDto>(_baseUrl, _userName, _password, null);
            if (_apiDto != null && _apiDto.IsValid)
            {
                List<DeviceTypeDto> deviceTypeDtos;
                // The flag passed to Init decides which of the two device-type links is loaded.
                if (isProfessional)
                {
                    deviceTypeDtos = await _requestHelper.getJsonAsync<List<DeviceTypeDto>>(_apiDto.ProfessionalDeviceTypesUrl, _userName, _password, null);
                }
                else
                {
                    deviceTypeDtos = await _requestHelper.getJsonAsync<List<DeviceTypeDto>>(_apiDto.EndCustomerDeviceTypesUrl, _userName, _password, null);
                }

                areLinksAvailable = deviceTypeLinksValid(deviceTypeDtos);
                // A copy of the list is kept only when the check passed; otherwise the cache is
                // set to null.
                _deviceTypeDtos = (areLinksAvailable) ? new List<DeviceTypeDto>(deviceTypeDtos) : null;
            }

            return areLinksAvailable;
        }

        private bool deviceTypeLinksValid(List<DeviceTypeDto> deviceTypes)
        {
            bool valid = false;

            if (deviceTypes != null)
            {
                int validCount = 0;
                foreach (DeviceTypeDto dto in deviceTypes)
                {
                    if (dto.IsValid)
                    {
                        validCount++;
                    }
                }
                // Every entry must be valid, so three entries with two valid give 2 != 3 and the
                // result is false. An empty list gives 0 == 0 and counts as valid.
                valid = (validCount == deviceTypes.Count);
            }

            return valid;
        }

        private async Task<T> executeJsonGet<T>(string url, T fallback)
        {
            T data = fallback;

            if (isAuthDataAvailable)
            {
                data = await _requestHelper.getJsonAsync<T>(url, _userName, _password, fallback);
            }

            return data;
        }

        private async Task<HttpResponseMessage> executeGet(string url)
        {
            HttpResponseMessage responseMessage = null;

            if (isAuthDataAvailable)
            {
                responseMessage = await _requestHelper.getAsync(url, _userName, _password);
            }

            return responseMessage;
        }

        private bool isAuthDataAvailable
        {
            get
            {
                // Both the user name and the password must be non-empty before a request is sent.
                return !string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password);
            }
        }
    }
}

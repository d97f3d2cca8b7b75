using System;

namespace Helper.Models.Backend
{
    /// <summary>
    /// One device type of the backend: where its data zip is and when that data was made.
    /// </summary>
    public class DeviceTypeDto
    {
        public string DeviceTypeId { get; set; }

        public string DeviceDataUrl { get; set; }

        public DateTime DeviceDataCreatedDate { get; set; }

        public bool IsValid => !string.IsNullOrEmpty(DeviceTypeId) && !string.IsNullOrEmpty(DeviceDataUrl);
    }
}

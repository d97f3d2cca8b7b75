namespace Helper.Models.Backend
{
    /// <summary>
    /// The backend's service links, answered at its base URL.
    /// </summary>
    public class ApiDto
    {
        public string IsAvailableUrl { get; set; }

        public string EndCustomerDeviceTypesUrl { get; set; }

        public string ProfessionalDeviceTypesUrl { get; set; }

        public bool IsValid => !string.IsNullOrEmpty(IsAvailableUrl)
                               && !string.IsNullOrEmpty(EndCustomerDeviceTypesUrl)
                               && !string.IsNullOrEmpty(ProfessionalDeviceTypesUrl);
    }
}

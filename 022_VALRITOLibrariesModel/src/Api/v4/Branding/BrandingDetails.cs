namespace VALRITO.Libraries.Model.Api.v4.Branding
{
    public class BrandingDetails
    {
        public string Name { get; set; }
        /// <summary>
        /// Settable, so building or deserializing the details can assign it.
        /// </summary>
        public string Version {get; set;}
        public string DisplayName { get; set; }
        /// <summary>
        /// Icon and Logo hold raw image bytes.
        /// </summary>
        public byte[] Icon { get; set; }
        public byte[] Logo { get; set; }
        public string CompanyName { get; set; }
        public string WebSite { get; set; }
        public string SupportSendBugReport { get; set; }
        public string SupportSendFeatureRequest { get; set; }
    }
}

/*
 * Holds a client's company name and email address as plain settable properties.
 */
namespace LicenseLibrary
{
    public class Client
    {
        public string CompanyName { get; set; }
        public string EmailAddress { get; set; }
    }
}

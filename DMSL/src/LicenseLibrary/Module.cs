using System;

namespace LicenseLibrary
{
    /// <summary>A licensed module. SubscriptionDate: last software release date covered;
    /// ValidityDate: end of this file's validity (download again before); ExpirationDate: end of the licence.</summary>
    public class Module
    {
        public string Name { get; set; }
        public int NumberOfLicenses { get; set; }
        public DateTime SubscriptionDate { get; set; }
        public DateTime ValidityDate { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}

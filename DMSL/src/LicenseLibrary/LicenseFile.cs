using System.Collections.Generic;
using System.Linq;

namespace LicenseLibrary
{
    /// <summary>Parsed licence file: the client and its licences (one per licence id / hardware code).</summary>
    public class LicenseFile
    {
        public Client Client { get; set; }
        public List<License> Licenses { get; set; }
        /// <summary>Maker's signature (base64) over the file without this property.</summary>
        public string Signature { get; set; }

        public License GetLicenseById(string id)
        {
            return Licenses?.FirstOrDefault(l => l.LicenseId == id);
        }
    }
}

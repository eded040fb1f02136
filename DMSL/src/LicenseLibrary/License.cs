/*
 * A license record: its id, hardware code, description and licensed modules, all plain settable
 * properties.
 */
using System.Collections.Generic;

namespace LicenseLibrary
{
    public class License
    {
        public string LicenseId { get; set; }
        public string HardwareCode { get; set; }
        public string Description { get; set; }
        public List<Module> Modules { get; set; }
    }
}

// DMSLExtensions example: the company, licence ids and module counts of a licence file (read only; no check is made or passed).
using System;
using System.IO;
using System.Linq;
using DMSL.Extensions;
using LicenseLibrary;
using Newtonsoft.Json;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1) { Console.WriteLine("usage: LicenceFileInfo <licence file>"); return 1; }
        LicenseFile file = JsonConvert.DeserializeObject<LicenseFile>(File.ReadAllText(args[0]));
        Console.WriteLine("Company: " + file.GetCompanyName());
        Console.WriteLine("Licence ids: " + string.Join(", ", file.GetLicenseIds()));
        foreach (License licence in file.Licenses)
            Console.WriteLine("Licences per module in " + licence.LicenseId + ": " + (licence.Modules.Count == 0 ? "none"
                : string.Join(", ", licence.Modules.Select(m => m.Name + " = " + file.GetNumberOfLicensesByModuleName(licence.LicenseId, m.Name)))));
        return 0;
    }
}

/*
 * Checks DMSL.LicenseLibrary's file validation and the extension queries on a parsed licence file.
 * The licence files are written into a per-instance temp folder that Dispose deletes. This
 * machine's hardware code is generated once per instance and put into the files meant to pass the
 * hardware check, so those files reach the later checks.
 */
using System;
using System.IO;
using System.Linq;
using DMSL.Extensions;
using Newtonsoft.Json;
using Xunit;
using Statuses = DMSL.LicenseLibrary.Statuses;

public class LicenseLibraryTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "dmsl_" + Guid.NewGuid().ToString("N"));
    readonly string code;

    public LicenseLibraryTests()
    {
        Directory.CreateDirectory(dir);
        DMSL.LicenseLibrary.GenerateHardwareCode(out code, out Statuses s);
    }

    public void Dispose() => Directory.Delete(dir, true);

    // A file for licence L1 on hardware code hw, module "full" (2 licences); L2 has no modules. The signature is not the maker's.
    static string File1(string hw, string expires = "2100-01-01T00:00:00Z") =>
        "{\"Client\":{\"CompanyName\":\"ACME\",\"EmailAddress\":\"a@b.c\"},\"Licenses\":[" +
        "{\"LicenseId\":\"L1\",\"HardwareCode\":\"" + hw + "\",\"Description\":\"d\",\"Modules\":[{\"Name\":\"full\",\"NumberOfLicenses\":2," +
        "\"SubscriptionDate\":\"2100-01-01T00:00:00Z\",\"ValidityDate\":\"2100-01-01T00:00:00Z\",\"ExpirationDate\":\"" + expires + "\"}]}," +
        "{\"LicenseId\":\"L2\",\"HardwareCode\":\"x\",\"Modules\":[]}],\"Signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}";

    [Theory]
    [InlineData("nofile", "full", Statuses.fileNotFound)]
    [InlineData("json", "full", Statuses.parseError)]
    [InlineData("otherhw", "full", Statuses.hardwareCodeError)]
    [InlineData("right", "cloud", Statuses.moduleNotFound)]
    [InlineData("expired", "full", Statuses.lengthError)]
    [InlineData("right", "full", Statuses.signatureError)]
    public void EachCheckRefusesWithItsStatus(string kind, string module, Statuses expected)
    {
        string path = Path.Combine(dir, "license.json");
        string content = kind == "json" ? "{ \"Licenses\": [" : kind == "otherhw" ? File1("0000-0000-0000-0000")
            : kind == "expired" ? File1(code, "2020-01-01T00:00:00Z") : File1(code);
        if (kind != "nofile")
            File.WriteAllText(path, content);
        var library = new DMSL.LicenseLibrary("L1", code, path);

        Statuses status = Statuses.NoProblem;
        // The missing file goes through ParseAndValidateLicenseFile, since the other entry point
        // takes file text, which cannot be read here. The fixed check date in 2026 keeps the 2020
        // expiry failing and the 2100 one passing, whatever the clock says.
        bool valid = kind == "nofile" ? library.ParseAndValidateLicenseFile(new DateTime(2026, 1, 1), out status, false)
            : library.ParseAndValidateLicenseFile_CheckModule(new DateTime(2026, 1, 1), File.ReadAllText(path), module, ref status);

        Assert.False(valid);
        Assert.Equal(expected, status);
        Assert.Null(library.ValidatedLicenseFile);
    }

    [Fact]
    public void HardwareCodeIsStableOnOneMachine()
    {
        Assert.True(DMSL.LicenseLibrary.GenerateHardwareCode(out string first, out Statuses s1));
        DMSL.LicenseLibrary.GenerateHardwareCode(out string second, out Statuses s2);
        Assert.NotEmpty(first);
        Assert.Equal(first, second);
    }

    [Fact]
    public void ExtensionsQueryAParsedLicenseFile()
    {
        var file = JsonConvert.DeserializeObject<LicenseLibrary.LicenseFile>(File1(code));

        Assert.Equal("ACME", file.GetCompanyName());
        Assert.Equal(new[] { "L1", "L2" }, file.GetLicenseIds().ToArray());
        // Counts come from the named licence's named module; an unknown licence or module gives 0
        // rather than throwing.
        Assert.Equal(2, file.GetNumberOfLicensesByModuleName("L1", "full"));
        Assert.Equal(0, file.GetNumberOfLicensesByModuleName("L9", "full"));
        Assert.Equal(0, file.GetNumberOfLicensesByModuleName("L1", "cloud"));
    }
}

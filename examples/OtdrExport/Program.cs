// 012 example: one OTDR run (WITSML 1.3.1 component cs_otdr) written as an XML file.
using System;
using System.IO;
using Ralviria.DataAccess;
using Ralviria.DataAccess.WITSML131.ComponentSchemas;
using Ralviria.DataAccess.WITSML131.ReferenceData;

static class Program
{
    static void Main(string[] args)
    {
        string output = args.Length > 0 ? args[0] : "otdr.xml";
        var otdr = new Otdr
        {
            Uid = "otdr1",
            ReasonForRun = OTDRReason.PostInstallation,
            DateTimeRun = new Timestamp(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero)),
            DataInWellLog = new RefNameString { UidRef = "log1", Value = "OTDR log" },
            FiberEndConncected = new RefNameString { UidRef = "end1", Value = "Surface end" },
            Comment = "Fiber checked after installation"
        };
        RalviriaFile.WriteFile(output, otdr, true);
        Console.WriteLine(File.ReadAllText(output));
    }
}

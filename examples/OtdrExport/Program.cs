// Ralviria.DataAccess.WITSML131.ComponentSchemas example: one OTDR run (WITSML 1.3.1 component cs_otdr) and one pump activity with two log rows
// (cs_pumpActivity) written as XML files.
using System;
using System.Collections.Generic;
using System.IO;
using Ralviria.DataAccess;
using Ralviria.DataAccess.WITSML131.ComponentSchemas;
using Ralviria.DataAccess.WITSML131.ReferenceData;

static class Program
{
    static void Main(string[] args)
    {
        // The first two command-line arguments, when given, name the OTDR and pump-activity files;
        // without them, both go to fixed names resolved against the working directory.
        string output = args.Length > 0 ? args[0] : "otdr.xml";
        string pumpOutput = args.Length > 1 ? args[1] : "pumpactivity.xml";
        // The run time is a fixed UTC instant, so every run writes the same timestamp; each
        // RefNameString pairs a uid reference with the text shown for it.
        var otdr = new Otdr
        {
            Uid = "otdr1",
            ReasonForRun = OTDRReason.PostInstallation,
            DateTimeRun = new Timestamp(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero)),
            DataInWellLog = new RefNameString { UidRef = "log1", Value = "OTDR log" },
            FiberEndConncected = new RefNameString { UidRef = "end1", Value = "Surface end" },
            Comment = "Fiber checked after installation"
        };
        // The file is read back from disk rather than serialised again, so the console shows
        // exactly what WriteFile put there; ReadAllText throws if the file is absent.
        RalviriaFile.WriteFile(output, otdr, true);
        Console.WriteLine(File.ReadAllText(output));

        // OTDRPerformed refers to the run above through otdr.Uid, so the two files stay linked if
        // that uid changes; the log rows need distinct uids, and FiberPumpedLength grows from 500
        // m to 1200 m between them.
        var pumpActivity = new PumpActivity
        {
            Uid = "pump1",
            Name = "Fiber pumping",
            InstalledFiber = new RefNameString { UidRef = "fiber1", Value = "Fiber 1" },
            PumpingDate = "2026-01-02",
            EngineerName = "J. Smith",
            ServiceCompany = "Example Well Services",
            PumpFluidType = "Water",
            PumpDirection = "down",
            OTDRPerformed = new[] { new RefNameString { UidRef = otdr.Uid, Value = "OTDR run" } },
            ExcessFiberRecovered = new LengthMeasure { Value = 12.5, Uom = "m" },
            PumpLog = new List<PumpLogRow>
            {
                new PumpLogRow { Uid = "row1", CableSpeed = new VelocityMeasure { Value = 0.5, Uom = "m/s" }, FiberPumpedLength = new LengthMeasure { Value = 500, Uom = "m" },
                    PumpPressure = new PressureMeasure { Value = 20, Uom = "bar" }, PumpFluid = "Water" },
                new PumpLogRow { Uid = "row2", CableSpeed = new VelocityMeasure { Value = 0.4, Uom = "m/s" }, FiberPumpedLength = new LengthMeasure { Value = 1200, Uom = "m" },
                    PumpPressure = new PressureMeasure { Value = 25, Uom = "bar" }, PumpFluid = "Water", Remarks = "Fiber at depth" }
            }
        };
        RalviriaFile.WriteFile(pumpOutput, pumpActivity, true);
        Console.WriteLine(File.ReadAllText(pumpOutput));
    }
}

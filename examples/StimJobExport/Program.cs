// WITSML example: a pumping schedule of one stage with two steps, pad and slurry (calculation units), written as a WITSML 2.0 StimJob file.
using System;
using System.Collections.Generic;
using System.IO;
using dmslib;

static class Program
{
    static void Main(string[] args)
    {
        // Without an argument, the file goes to stimjob.xml in the working directory.
        string output = args.Length > 0 ? args[0] : "stimjob.xml";
        // The unit table is looked up beside the executable, not in the working directory, so the
        // program works when started from elsewhere as long as uf/UnitConverter.txt ships with it.
        var converter = new UnitConverter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uf", "UnitConverter.txt"));
        var units = new WITSML.Units(converter, WITSML.Units.UnitSystem.metric1);
        // Both steps share this one fluid object.
        var fluid = new FluidTableType.FluidType("Slickwater", FluidTableType.FluidDescriptions.RHEOLOGY_DATA, null, null, 1, 1, 1000);
        // JobSlurryTotalDesign is 50 on each step, the sum of the step totals 20 and 30; the pad
        // carries proppant "-" and no concentrations, while the slurry's average of 200 lies
        // midway between start 100 and end 300.
        var schedule = new List<PumpingScheduleType.PumpingStageType>
        {
            new PumpingScheduleType.PumpingStageType { StepNumber = 1, Name = "Pad", Fluid = fluid, Proppant = new PumpingScheduleType.ProppantType { Name = "-" },
                StepSlurryTotalDesign = 20, StepFluidTotalDesign = 20, JobSlurryTotalDesign = 50, SlurryFlowRateAverageDesign = 3,
                Additives = new List<PumpingScheduleType.AdditiveType> { new PumpingScheduleType.AdditiveType { Identifier = "A1", Name = "Friction reducer",
                    Type = PumpingScheduleType.AdditiveTypes.Liquid, Unit = PumpingScheduleType.AdditiveUnits.ChemicalUnit, ConcentrationDesign = 1, StageTotalDesign = 0.02, RateDesign = 0.003 } } },
            new PumpingScheduleType.PumpingStageType { StepNumber = 2, Name = "Slurry", Fluid = fluid,
                Proppant = new PumpingScheduleType.ProppantType { Name = "Sand", SpecificGravity = 2.65, BulkDensity = 1600 },
                ProppantConcentrationStartDesign = 100, ProppantConcentrationEndDesign = 300, ProppantConcentrationAverageDesign = 200, StepProppantTotalDesign = 5000,
                ProppantRateAverageDesign = 600, StepSlurryTotalDesign = 30, StepFluidTotalDesign = 28, JobSlurryTotalDesign = 50, SlurryFlowRateAverageDesign = 4,
                Additives = new List<PumpingScheduleType.AdditiveType>() }
        };
        WITSML.Convert.ConvertToStimJob(schedule, units, output);
        Console.WriteLine(File.Exists(output) ? File.ReadAllText(output) : "Not written");
    }
}

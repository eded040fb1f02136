/*
 * Runs dmslib data through the WITSML Convert class and reads the written XML back with LINQ to
 * XML. Elements are matched by local name, so the WITSML namespace never has to be spelled out.
 * Units is built with the metric1 system from the UnitConverter.txt beside the test binaries, and
 * the expected strings show what that yields: m3, kg/m3, L and mm. Each test writes into its own
 * temp folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using dmslib;
using Xunit;

namespace WITSML.Tests
{
    public class WITSMLTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "witsmltests_" + Guid.NewGuid().ToString("N"));
        readonly Units units = new Units(new UnitConverter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uf", "UnitConverter.txt")), Units.UnitSystem.metric1);

        public WITSMLTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        static IEnumerable<XElement> All(XContainer x, string name) => x.Descendants().Where(e => e.Name.LocalName == name);
        static XElement One(XContainer x, string name) => All(x, name).First();
        /// <summary>
        /// M rounds to six decimals before printing, so conversion noise such as 19.999999999 still
        /// compares as 20, and it appends the uom attribute after a space. One takes the first
        /// match in document order and throws when there is none.
        /// </summary>
        static string M(XElement e) => Math.Round(double.Parse(e.Value, CultureInfo.InvariantCulture), 6).ToString(CultureInfo.InvariantCulture) + " " + (string)e.Attribute("uom");

        [Fact]
        public void StimJob_FromTwoStageSchedule_WritesStepsMaterialsAndCatalogue()
        {
            var fluid = new FluidTableType.FluidType("Slickwater", FluidTableType.FluidDescriptions.RHEOLOGY_DATA, null, null, 1, 1, 1000);
            // Stage 1 (Pad) has the placeholder proppant "-" and a liquid additive. Stage 2
            // (Slurry) has real sand and a dry additive, so each material path is hit once.
            var schedule = new List<PumpingScheduleType.PumpingStageType>
            {
                new PumpingScheduleType.PumpingStageType { StepNumber = 1, Name = "Pad", Fluid = fluid, Proppant = new PumpingScheduleType.ProppantType { Name = "-" },
                    StepSlurryTotalDesign = 20, StepFluidTotalDesign = 20, JobSlurryTotalDesign = 50, SlurryFlowRateAverageDesign = 3,
                    Additives = new List<PumpingScheduleType.AdditiveType> { new PumpingScheduleType.AdditiveType { Identifier = "A1", Name = "FR-1",
                        Type = PumpingScheduleType.AdditiveTypes.Liquid, Unit = PumpingScheduleType.AdditiveUnits.ChemicalUnit, ConcentrationDesign = 1, StageTotalDesign = 0.02, RateDesign = 0.003 } } },
                new PumpingScheduleType.PumpingStageType { StepNumber = 2, Name = "Slurry", Fluid = fluid,
                    Proppant = new PumpingScheduleType.ProppantType { Name = "Sand", SpecificGravity = 2.65, BulkDensity = 1600 },
                    ProppantConcentrationStartDesign = 100, ProppantConcentrationEndDesign = 300, ProppantConcentrationAverageDesign = 200,
                    StepProppantTotalDesign = 5000, ProppantRateAverageDesign = 600, StepSlurryTotalDesign = 30, StepFluidTotalDesign = 28, JobSlurryTotalDesign = 50, SlurryFlowRateAverageDesign = 4,
                    Additives = new List<PumpingScheduleType.AdditiveType> { new PumpingScheduleType.AdditiveType { Identifier = "A2", Name = "Breaker",
                        Type = PumpingScheduleType.AdditiveTypes.Dry, Unit = PumpingScheduleType.AdditiveUnits.HydrationUnit, StageTotalDesign = 10, RateDesign = 0.5 } } }
            };
            string path = Path.Combine(dir, "stimjob.xml");
            // ConvertToStimJob writes the file itself and lets I/O errors escape, as the
            // missing-folder call at the end shows.
            Convert.ConvertToStimJob(schedule, units, path);

            XDocument x = XDocument.Load(path);
            Assert.Equal("1.1", (string)x.Root.Attribute("schemaVersion"));
            Assert.Equal("50 m3", M(One(x, "TotalVolume")));
            var steps = All(x, "JobStep").ToList();
            Assert.Equal(new[] { "1 Pad", "2 Slurry" }, steps.Select(s => One(s, "StepNumber").Value + " " + One(s, "StepName").Value));
            // The "-" proppant leaves the Pad with zero start and end concentrations and, below,
            // no MaterialUsed.
            Assert.Equal(new[] { "20 m3", "3 m3/min", "1000 kg/m3", "1 Euc", "0 kg/m3", "0 kg/m3" },
                new[] { "FluidVolSlurry", "AvgSlurryRate", "Density", "SpecificGravity", "StartProppantConcSurface", "EndProppantConcSurface" }.Select(n => M(One(steps[0], n))));
            Assert.Empty(All(steps[0], "MaterialUsed"));
            var additive = One(steps[0], "AdditiveConcentration");
            // The liquid additive's stage total 0.02 and rate 0.003 come out 1000 times larger, as
            // 20 L and 3 L/min, while the concentration 1 stays 1 L/m3.
            Assert.Equal("A1: 1 L/m3, 20 L, 3 L/min", (string)additive.Attribute("uid") + ": " + M(One(additive, "VolumeConcentration")) + ", " + M(One(additive, "Volume")) + ", " + M(One(additive, "VolumetricFlowRate")));
            Assert.Equal("200 kg/m3", M(One(steps[1], "AvgProppantConcSurface")));
            var sand = One(steps[1], "MaterialUsed");
            Assert.Equal("Sand: 5000 kg, 600 kg/min", (string)sand.Attribute("uid") + ": " + M(One(sand, "Mass")) + ", " + M(One(sand, "MassFlowRate")));
            // The dry additive is expected as a Mass of 10 kg, from its StageTotalDesign of 10.
            Assert.Equal("10 kg", M(One(One(steps[1], "AdditiveConcentration"), "Mass")));

            var catalog = One(x, "MaterialCatalog");
            var agent = All(catalog, "ProppantAgents").Single();
            // SpecificGravity is a bare number with no uom, so it is read as text rather than
            // through M.
            Assert.Equal("Sand 2.65 1600 kg/m3", One(agent, "Name").Value + " " + One(agent, "SpecificGravity").Value + " " + M(One(agent, "BulkDensity")));
            var additives = All(catalog, "Additives").Single();  // only step 1 fills the catalogue
            Assert.Equal("A1 FR-1 FCU Liquid Additive", (string)additives.Attribute("uid") + " " + One(additives, "Name").Value + " " + One(additives, "SupplierCode").Value + " " + One(additives, "Type").Value);
            Assert.ThrowsAny<IOException>(() => Convert.ConvertToStimJob(schedule, units, Path.Combine(dir, "missing", "stimjob.xml")));
        }

        [Fact]
        public void WellGeometry_OneSectionPerDeviationPoint_InMillimetres()
        {
            var well = new WellParameters { DeviationData = new List<WellParameters.WellDeviationDataPoint> { new WellParameters.WellDeviationDataPoint { md = 0.1 }, new WellParameters.WellDeviationDataPoint { md = 0.25 } } };
            string path = Path.Combine(dir, "geometry.xml");
            Assert.True(Convert.WriteToFile(path, Convert.ConvertWellGeometry(well, units)));
            // Each deviation point becomes one section whose inner diameter is its md times 1000,
            // in mm: 0.1 gives 100 mm and 0.25 gives 250 mm.
            Assert.Equal(new[] { "100 mm", "250 mm" }, All(XDocument.Load(path), "InnerDiameterSection").Select(M));

            // With no deviation data, the section list stays null rather than empty.
            Assert.Null(Convert.ConvertWellGeometry(new WellParameters(), units).WellboreGeometrySection);
            // ConvertWellGeometry takes a null well without throwing, since it runs before
            // WriteToFile is called. WriteToFile then reports the missing folder by returning
            // false, unlike ConvertToStimJob, which throws.
            Assert.False(Convert.WriteToFile(Path.Combine(dir, "no", "such", "dir.xml"), Convert.ConvertWellGeometry(null, units)));
        }
    }
}

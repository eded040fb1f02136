/*
 * Converts the program's well data and pumping schedules into WITSML data objects from the
 * Ralviria data-access library, and writes those objects to files. ConvertWellGeometry turns
 * deviation points into wellbore geometry sections. ConvertToStimJobStage builds a StimJob with
 * one stage, one step per schedule entry, and a material catalog of proppants and additives. Each
 * numeric value goes through a Units.UnitType looked up for its unit group, which supplies both
 * the converted number and its WITSML unit string. ConvertToStimJob builds the job and writes it,
 * letting write errors propagate, while WriteToFile reports success as a boolean.
 */
using Ralviria.DataAccess.WITSML200.ComponentSchemas;
using Ralviria.DataAccess.WITSML200.ReferenceData;
using Ralviria.DataAccess.WITSML200;
using System;
using System.Collections.Generic;
using System.Linq;
using dmslib;

namespace WITSML
{
    /// <summary>
    /// The class has no fields, so every method works only on its arguments and the methods can be
    /// called in any order.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// When there is nothing to convert, the method returns an empty geometry whose section
        /// list stays null rather than returning null, so callers can always dereference the
        /// result.
        /// </summary>
        public static WellboreGeometry ConvertWellGeometry(WellParameters wellParameters, Units units)
        {
            WellboreGeometry wellboreGeometry = new WellboreGeometry();
            if (wellParameters == null) return wellboreGeometry;
            if (wellParameters.DeviationData == null) return wellboreGeometry;
            if (wellParameters.DeviationData.Count == 0) return wellboreGeometry;
            // The section list is created only once deviation data exists, and it gets one section
            // per deviation point in input order.
            wellboreGeometry.WellboreGeometrySection = new List<WellboreGeometrySection>();
            foreach (WellParameters.WellDeviationDataPoint dataPoint in wellParameters.DeviationData)
            {
                wellboreGeometry.WellboreGeometrySection.Add(new WellboreGeometrySection());
                wellboreGeometry.WellboreGeometrySection.Last().InnerDiameterSection = new LengthMeasure();
                Units.UnitType measureType = units.GetUnit(Units.UnitGroups.LengthUom_Diameter);
                // Each section's inner diameter takes the point's md value converted with the
                // diameter unit; CalculateValue gives the number and unitWitsml the matching unit
                // string, so both must come from the same measureType.
                wellboreGeometry.WellboreGeometrySection.Last().InnerDiameterSection.Value = measureType.CalculateValue(dataPoint.md);
                wellboreGeometry.WellboreGeometrySection.Last().InnerDiameterSection.Uom = measureType.unitWitsml;
            }
            return wellboreGeometry;
        }

        /// <summary>
        /// Returns true when the write completes and false if it throws; the exception itself is
        /// discarded, so callers learn only that the write failed.
        /// </summary>
        public static bool WriteToFile(string filepath, object ralviriaObject)
        {
            try
            {
                Ralviria.DataAccess.RalviriaFile.WriteFile(filepath, ralviriaObject, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A failed file write throws the exception raised by the file writer, so the caller can
        /// tell whether the file was saved.
        /// </summary>
        public static void ConvertToStimJob(List<PumpingScheduleType.PumpingStageType> pumpingSchedule, Units units, string filepath)
        {
            // The whole job is built before anything is written, so an exception during conversion
            // also escapes before any file is touched.
            StimJob stimJob = ConvertToStimJobStage(pumpingSchedule, units);
            Ralviria.DataAccess.RalviriaFile.WriteFile(filepath, stimJob, true);
        }

        /// <summary>
        /// Builds the job in memory without writing it. An empty schedule gives one stage with an
        /// empty step list and no TotalVolume, and units decides both the schema version and every
        /// conversion.
        /// </summary>
        public static StimJob ConvertToStimJobStage(List<PumpingScheduleType.PumpingStageType> pumpingSchedule, Units units)
        {
            StimJob stimJob = new StimJob();
            if(units.unitSystem == Units.UnitSystem.metric1) stimJob.SchemaVersion = "1.1";    // STIM JOB Metric m3 ppa: new Volume: slurry, fluid, proppant as ft3
            else stimJob.SchemaVersion = "1.2";                                                // STIM JOB US gal, lbs: new Volume: slurry, fluid, proppant as ft3
            // Exactly one stage is created. Later code reaches it and its current step through
            // Last(), so each step must be appended before its fields are set.
            stimJob.JobStage = new List<StimJobStage>();
            stimJob.JobStage.Add(new StimJobStage());
            stimJob.JobStage.Last().JobStep = new List<StimJobStep>();
            stimJob.MaterialCatalog = new StimJobMaterialCatalog();
            stimJob.MaterialCatalog.ProppantAgents = new List<StimProppantAgent>();
            stimJob.MaterialCatalog.Additives = new List<StimAdditive>();               // Need this initialized not to break checking for ultimate pump operation step.

            // This variable is reused for every measure, so each conversion must fetch its own
            // unit group just before use; otherwise a value would be converted with the previous
            // group's unit.
            Units.UnitType measureType = null;

            for (int i = 0; i < pumpingSchedule.Count; i++)
            {
                stimJob.JobStage.Last().JobStep.Add(new StimJobStep());

                stimJob.JobStage.Last().JobStep.Last().StepNumber = pumpingSchedule[i].StepNumber;

                stimJob.JobStage.Last().JobStep.Last().StepName = pumpingSchedule[i].Name;

                stimJob.JobStage.Last().JobStep.Last().Fluid = new StimFluid();
                // One slurry-volume unit serves three values: the step slurry volume, the stage
                // total and the step fluid volume.
                measureType = units.GetUnit(Units.UnitGroups.VolumeUom_SlurryVolume);
                stimJob.JobStage.Last().JobStep.Last().FluidVolSlurry = new VolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].StepSlurryTotalDesign), measureType.unitWitsml);

                // The stage total is overwritten on every entry, so the JobSlurryTotalDesign of
                // the last schedule entry is the value that remains.
                stimJob.JobStage.Last().TotalVolume = new VolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].JobSlurryTotalDesign), measureType.unitWitsml);
                stimJob.JobStage.Last().JobStep.Last().Fluid.Volume = new VolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].StepFluidTotalDesign), measureType.unitWitsml);

                measureType = units.GetUnit(Units.UnitGroups.VolumePerTimeUom_SlurryRate);
                stimJob.JobStage.Last().JobStep.Last().AvgSlurryRate = new VolumePerTimeMeasure(measureType.CalculateValue(pumpingSchedule[i].SlurryFlowRateAverageDesign), measureType.unitWitsml);    // avg slurry rate

                stimJob.JobStage.Last().JobStep.Last().Fluid.Name = pumpingSchedule[i].Fluid.Name;                                        // fluid name

                measureType = units.GetUnit(Units.UnitGroups.MassPerVolumeUom_Density);
                stimJob.JobStage.Last().JobStep.Last().Fluid.Density = new MassPerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].Fluid.FluidDensity), measureType.unitWitsml);     // fluid density

                // Specific gravity comes from the same fluid density through a density-to-SG
                // conversion, and it is tagged with a fixed dimensionless unit instead of a
                // unitWitsml string.
                measureType = units.GetUnitDensityToSG();
                stimJob.JobStage.Last().JobStep.Last().Fluid.SpecificGravity = new DimensionlessMeasure(measureType.CalculateValue(pumpingSchedule[i].Fluid.FluidDensity), DimensionlessUom.Item01);   // fluid specific gravity

                // A step carries proppant only when its proppant name is not "-" and at least one
                // of its start or end concentrations is non-zero. For example, start 0 and end 2
                // takes this branch, while a name of "-", or 0 and 0, takes the else branch.
                if (pumpingSchedule[i].Proppant.Name != "-" && (pumpingSchedule[i].ProppantConcentrationStartDesign != 0 || pumpingSchedule[i].ProppantConcentrationEndDesign != 0) ) 
                {
                    measureType = units.GetUnit(Units.UnitGroups.MassPerVolumeUom_ProppantConcentration);
                    stimJob.JobStage.Last().JobStep.Last().StartProppantConcSurface = new MassPerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].ProppantConcentrationStartDesign), measureType.unitWitsml);
                    stimJob.JobStage.Last().JobStep.Last().EndProppantConcSurface = new MassPerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].ProppantConcentrationEndDesign), measureType.unitWitsml);
                    stimJob.JobStage.Last().JobStep.Last().AvgProppantConcSurface = new MassPerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].ProppantConcentrationAverageDesign), measureType.unitWitsml);

                    // MaterialUsed holds exactly one entry, whose Uid is the proppant name; the
                    // duplicate scan below reads only index 0 of earlier steps.
                    stimJob.JobStage.Last().JobStep.Last().MaterialUsed = new List<StimMaterialQuantity>();
                    stimJob.JobStage.Last().JobStep.Last().MaterialUsed.Add(new StimMaterialQuantity());
                    stimJob.JobStage.Last().JobStep.Last().MaterialUsed.Last().Uid = pumpingSchedule[i].Proppant.Name;

                    measureType = units.GetUnit(Units.UnitGroups.MassUom_ProppantWeight);
                    stimJob.JobStage.Last().JobStep.Last().MaterialUsed.Last().Mass = new MassMeasure(measureType.CalculateValue(pumpingSchedule[i].StepProppantTotalDesign), measureType.unitWitsml);
                    // The proppant mass flow rate is converted with the additive mass-rate unit
                    // group.
                    measureType = units.GetUnit(Units.UnitGroups.MassPerTimeUom_AdditiveRate);
                    stimJob.JobStage.Last().JobStep.Last().MaterialUsed.Last().MassFlowRate = new MassPerTimeMeasure(measureType.CalculateValue(pumpingSchedule[i].ProppantRateAverageDesign), measureType.unitWitsml);

                    // Set to true when an earlier step already used this proppant name, which
                    // means its catalog entry already exists.
                    bool addeadProppant = false;

                    // Only earlier steps are scanned. The current step is excluded by reference
                    // because it already holds this name, and steps with a null MaterialUsed are
                    // skipped. For example, steps using A, "-", A add A to the catalog once, at
                    // the first step.
                    foreach (var step in stimJob.JobStage.Last().JobStep)
                    {
                        if(step.MaterialUsed != null && step != stimJob.JobStage.Last().JobStep.Last())
                        {
                            if(step.MaterialUsed.Count > 0)
                            {
                                if (pumpingSchedule[i].Proppant.Name == step.MaterialUsed[0].Uid)
                                {
                                    addeadProppant = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The first use of a proppant name adds one catalog agent whose Uid and Name
                    // are both that name, matching the Uid in the step's MaterialUsed.
                    if(!addeadProppant)
                    {
                        stimJob.MaterialCatalog.ProppantAgents.Add(new StimProppantAgent());
                        stimJob.MaterialCatalog.ProppantAgents.Last().Uid = pumpingSchedule[i].Proppant.Name;
                        stimJob.MaterialCatalog.ProppantAgents.Last().Name = pumpingSchedule[i].Proppant.Name;
                        stimJob.MaterialCatalog.ProppantAgents.Last().ISO13503_2Properties = new List<StimISO13503_2Properties>();
                        stimJob.MaterialCatalog.ProppantAgents.Last().ISO13503_2Properties.Add(new StimISO13503_2Properties());
                        stimJob.MaterialCatalog.ProppantAgents.Last().ISO13503_2Properties.Last().SpecificGravity = pumpingSchedule[i].Proppant.SpecificGravity;

                        // This density lookup passes metric1 explicitly as a second argument,
                        // unlike the other lookups, which rely on units alone.
                        measureType = units.GetUnit(Units.UnitGroups.MassPerVolumeUom_Density, (int)Units.UnitSystem.metric1);
                        stimJob.MaterialCatalog.ProppantAgents.Last().ISO13503_2Properties.Last().BulkDensity = new MassPerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].Proppant.BulkDensity), measureType.unitWitsml);
                    }
                }
                else
                {
                    // Steps without proppant still get start and end concentrations of zero in the
                    // concentration unit, but no average concentration and no MaterialUsed list,
                    // which keeps them out of the duplicate scan.
                    measureType = units.GetUnit(Units.UnitGroups.MassPerVolumeUom_ProppantConcentration);
                    stimJob.JobStage.Last().JobStep.Last().StartProppantConcSurface = new MassPerVolumeMeasure(0, measureType.unitWitsml);
                    stimJob.JobStage.Last().JobStep.Last().EndProppantConcSurface = new MassPerVolumeMeasure(0, measureType.unitWitsml);
                }

                // When Additives is null, the step's AdditiveConcentration stays unset; an empty
                // list produces an empty one.
                if (pumpingSchedule[i].Additives != null)
                {
                    stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration = new List<StimMaterialQuantity>();

                    for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                    {
                        stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Add(new StimMaterialQuantity());
                        stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().Uid = pumpingSchedule[i].Additives[j].Identifier;

                        // Liquid additives are described by volume, volume concentration and
                        // volumetric rate, and every other type by mass and mass rate.
                        if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                        {
                            measureType = units.GetUnit(Units.UnitGroups.VolumePerVolumeUom_AdditiveVolConc);
                            stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().VolumeConcentration = new VolumePerVolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].Additives[j].ConcentrationDesign), measureType.unitWitsml);
                            measureType = units.GetUnit(Units.UnitGroups.VolumeUom_AdditiveVolume);
                            stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().Volume = new VolumeMeasure(measureType.CalculateValue(pumpingSchedule[i].Additives[j].StageTotalDesign), measureType.unitWitsml);
                            measureType = units.GetUnit(Units.UnitGroups.VolumePerTimeUom_AdditiveRate);
                            stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().VolumetricFlowRate = new VolumePerTimeMeasure(measureType.CalculateValue(pumpingSchedule[i].Additives[j].RateDesign), measureType.unitWitsml);
                        }
                        else
                        {
                            measureType = units.GetUnit(Units.UnitGroups.MassUom_AdditiveWeight);
                            stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().Mass = new MassMeasure( measureType.CalculateValue(pumpingSchedule[i].Additives[j].StageTotalDesign), measureType.unitWitsml);
                            measureType = units.GetUnit(Units.UnitGroups.MassPerTimeUom_AdditiveRate);
                            stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().MassFlowRate = new MassPerTimeMeasure(measureType.CalculateValue(pumpingSchedule[i].Additives[j].RateDesign), measureType.unitWitsml);
                        }

                        // Catalog additive entries come only from the first schedule entry. An
                        // additive that first appears in a later step is referenced by Uid in that
                        // step but gets no catalog entry.
                        if(i == 0)  // Only stage 1 contains material catalogue
                        {
                            stimJob.MaterialCatalog.Additives.Add(new StimAdditive());
                            stimJob.MaterialCatalog.Additives.Last().Name = pumpingSchedule[i].Additives[j].Name;
                            // The catalog Uid is copied from the concentration entry just added,
                            // so both equal the additive's Identifier.
                            stimJob.MaterialCatalog.Additives.Last().Uid = stimJob.JobStage.Last().JobStep.Last().Fluid.AdditiveConcentration.Last().Uid;
                            stimJob.MaterialCatalog.Additives.Last().SupplierCode = pumpingSchedule[i].Additives[j].UnitId.ToString();
                            // The supplier name and code are chosen from the additive's Unit:
                            // HydrationUnit and ChemicalUnit each have their own pair, and any
                            // other value falls back to the blender pair.
                            if (pumpingSchedule[i].Additives[j].Unit == PumpingScheduleType.AdditiveUnits.HydrationUnit)
                            {
                                stimJob.MaterialCatalog.Additives.Last().Supplier = "Frac Hydration Unit";
                                stimJob.MaterialCatalog.Additives.Last().SupplierCode = "FHU";
                            }
                            else if (pumpingSchedule[i].Additives[j].Unit == PumpingScheduleType.AdditiveUnits.ChemicalUnit)
                            {
                                stimJob.MaterialCatalog.Additives.Last().Supplier = "Frac Chemical Unit";
                                stimJob.MaterialCatalog.Additives.Last().SupplierCode = "FCU";
                            }
                            else
                            {
                                stimJob.MaterialCatalog.Additives.Last().Supplier = "Frac Blender Unit";
                                stimJob.MaterialCatalog.Additives.Last().SupplierCode = "FBU";
                            }
                            // The catalog type string follows the same liquid-or-not test used
                            // above for choosing volume or mass measures.
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Liquid)    stimJob.MaterialCatalog.Additives.Last().Type = "Liquid Additive";
                            else stimJob.MaterialCatalog.Additives.Last().Type = "Dry Additive";
                        }
                    }
                }
            }

            // The job is returned unwritten; ConvertToStimJob is the path that also saves it to a
            // file.
            return stimJob;
        }
    }
}

/*
 * Converts numbers from the program's internal units, named by constants in
 * dmslib.BottomHoleSettings.Units, into the units written to WITSML, and pairs each with a
 * matching WITSML unit-of-measure enum value. A caller builds Units with a UnitConverter and a
 * UnitSystem, then calls GetUnit with a UnitGroups value. GetUnit picks the metric or imperial
 * table from the unitSystem field and returns a freshly built UnitType. The caller then runs raw
 * values through UnitType.CalculateValue and writes unitWitsml alongside the result. Metric output
 * units are looked up by name through the converter, while imperial ones carry their factor and
 * offset inline.
 */
using dmslib;
using System;
using Ralviria.DataAccess.WITSML200.ReferenceData;

namespace WITSML
{
    /// <summary>
    /// Class that handles unit conversions.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// Read on each GetUnit call, so assigning this public field after construction switches
        /// the table used by later calls; the constructor always overwrites this default.
        /// </summary>
        public UnitSystem unitSystem = UnitSystem.metric1;
        /// <summary>
        /// Every internal-unit lookup and every metric output lookup goes through this converter,
        /// so constructing with null makes GetUnit and GetUnitDensityToSG throw
        /// NullReferenceException.
        /// </summary>
        private UnitConverter unitConverter = null;

        /// <summary>
        /// Init.
        /// </summary>
        /// <param name="unitConverter"></param>
        /// <param name="unitSystem"></param>
        public Units(UnitConverter unitConverter, UnitSystem unitSystem)
        {
            this.unitConverter = unitConverter;
            this.unitSystem = unitSystem;
        }

        /// <summary>
        /// Enum of unit group names.
        /// </summary>
        public enum UnitGroups
        {
            /// <summary>
            /// Each member selects one case in both GetUnitMetric1 and GetUnitImperial1; a new
            /// member needs a case in both, or GetUnit throws NotImplementedException for it.
            /// </summary>
            LengthUom_LengthDepth,
            LengthUom_Diameter,
            MassPerVolumeUom_ProppantConcentration,
            VolumeUom_SlurryVolume,
            MassPerVolumeUom_Density,
            VolumePerVolumeUom_AdditiveVolConc,
            MassUom_AdditiveWeight,
            VolumeUom_AdditiveVolume,
            /// <summary>
            /// Carries the same internal unit, output unit and WITSML value as
            /// MassUom_AdditiveWeight in both tables; only the group name differs.
            /// </summary>
            MassUom_ProppantWeight,
            MassPerTimeUom_AdditiveRate,
            VolumePerTimeUom_AdditiveRate,
            VolumePerTimeUom_SlurryRate
        };

        /// <summary>
        /// Enum of unit systems.
        /// </summary>
        public enum UnitSystem
        {
            /// <summary>
            /// GetUnit treats any value other than imperial1, including an integer cast outside
            /// this enum, as metric1.
            /// </summary>
            metric1 = 0,
            imperial1 = 1
        };

        /// <summary>
        /// Data structure of a specific unit.
        /// </summary>
        public class UnitType
        {
            //Internal unit
            public UnitConverter.unitType unitIn = null;
            //WITSML unit
            public UnitConverter.unitType unitOut = null;
            /// <summary>
            /// Holds a boxed WITSML enum value such as LengthUom.m or MassUom.lb; its enum type
            /// varies by group, so a caller must cast it to the type that matches the group it
            /// asked for.
            /// </summary>
            public object unitWitsml = null;
            /// <summary>
            /// Gets value converted from internal to WITSML unit.
            /// </summary>
            /// <param name="valIn"></param>
            /// <returns></returns>
            public double CalculateValue(double valIn)
            {
                // Passes the factor and offset of both units to the static
                // UnitConverter.CalculateValue. On a UnitType built with default fields, unitIn
                // and unitOut are null and this line throws NullReferenceException, so instances
                // should come from GetUnit or GetUnitDensityToSG, which fill both.
                return UnitConverter.CalculateValue(valIn, unitIn.factor, unitIn.offset, unitOut.factor, unitOut.offset);
            }
        }

        /// <summary>
        /// Gets metric WITSML units.
        /// </summary>
        /// <param name="unitGroup"></param>
        /// <returns></returns>
        private UnitType GetUnitMetric1(UnitGroups unitGroup)
        {
            // Stays null when unitGroup matches no case, which GetUnit turns into
            // NotImplementedException.
            UnitType unitType = null;
            switch (unitGroup)
            {
                // The internal unit of each case comes from a dmslib constant, and the output unit
                // from a name string. The converter resolves both, so each case depends on names
                // the converter knows.
                case UnitGroups.LengthUom_LengthDepth:
                    //MD, TVD
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT),
                        unitOut = unitConverter.GetUnitParameters("m"),
                        unitWitsml = LengthUom.m
                    };
                    break;
                // Shares its internal unit with LengthUom_LengthDepth; only the output differs, mm
                // here instead of m.
                case UnitGroups.LengthUom_Diameter:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT),
                        unitOut = unitConverter.GetUnitParameters("mm"),
                        unitWitsml = LengthUom.mm
                    };
                    break;
                case UnitGroups.MassPerVolumeUom_ProppantConcentration:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_PROPPANT_CONC_UNIT),
                        unitOut = unitConverter.GetUnitParameters("kg/m³"),
                        unitWitsml = MassPerVolumeUom.kgPerM3
                    };
                    break;
                case UnitGroups.VolumeUom_SlurryVolume:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_UNIT),
                        unitOut = unitConverter.GetUnitParameters("m³"),
                        unitWitsml = VolumeUom.m3
                    };
                    break;
                // Metric density has a single output, kg/m³, with no setNr branch; the imperial
                // table splits this group on setNr.
                case UnitGroups.MassPerVolumeUom_Density:  //Cement density
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DENSITY_UNIT),
                        unitOut = unitConverter.GetUnitParameters("kg/m³"),
                        unitWitsml = MassPerVolumeUom.kgPerM3
                    };
                    break;
                case UnitGroups.VolumePerVolumeUom_AdditiveVolConc:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_CONCENTRATION),
                        unitOut = unitConverter.GetUnitParameters("l/m³"),
                        unitWitsml = VolumePerVolumeUom.lPerM3
                    };
                    break;
                case UnitGroups.MassUom_AdditiveWeight:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_WEIGHT),
                        unitOut = unitConverter.GetUnitParameters("kg"),
                        unitWitsml = MassUom.kg
                    };
                    break;
                // Uses the same internal volume unit as VolumeUom_SlurryVolume, but writes litres
                // instead of cubic metres.
                case UnitGroups.VolumeUom_AdditiveVolume:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_UNIT),
                        unitOut = unitConverter.GetUnitParameters("l"),
                        unitWitsml = VolumeUom.l
                    };
                    break;
                case UnitGroups.MassUom_ProppantWeight:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_WEIGHT),
                        unitOut = unitConverter.GetUnitParameters("kg"),
                        unitWitsml = MassUom.kg
                    };
                    break;
                case UnitGroups.MassPerTimeUom_AdditiveRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_MASS_FLOW_RATE),
                        unitOut = unitConverter.GetUnitParameters("kg/min"),
                        unitWitsml = MassPerTimeUom.kgPerMIN
                    };
                    break;
                case UnitGroups.VolumePerTimeUom_AdditiveRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT),
                        unitOut = unitConverter.GetUnitParameters("l/min"),
                        unitWitsml = VolumePerTimeUom.lPerMIN
                    };
                    break;
                // Shares the internal flow-rate unit with VolumePerTimeUom_AdditiveRate; slurry
                // rate is written in m³/min, additive rate in l/min.
                case UnitGroups.VolumePerTimeUom_SlurryRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT),
                        unitOut = unitConverter.GetUnitParameters("m³/min"),
                        unitWitsml = VolumePerTimeUom.m3PerMIN
                    };
                    break;
            }
            return unitType;
        }

        /// <summary>
        /// Gets imperial WITSML units.
        /// </summary>
        /// <param name="unitGroup"></param>
        /// <param name="setNr"></param>
        /// <returns></returns>
        private UnitType GetUnitImperial1(UnitGroups unitGroup, int setNr = 0)
        {
            // Follows the same pattern as GetUnitMetric1. Here each output unit is built inline
            // with a name, a factor and a zero offset rather than looked up through the converter,
            // and setNr matters only for MassPerVolumeUom_Density.
            UnitType unitType = null;
            switch (unitGroup)
            {
                case UnitGroups.LengthUom_LengthDepth:
                    //MD, TVD
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "ft", factor = 0.3048, offset = 0.0 },
                        unitWitsml = LengthUom.ft
                    };
                    break;
                case UnitGroups.LengthUom_Diameter:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "inch", factor = 0.0254, offset = 0.0 },
                        unitWitsml = LengthUom.inch
                    };
                    break;
                case UnitGroups.MassPerVolumeUom_ProppantConcentration:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_PROPPANT_CONC_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "lb/gal", factor = 119.8264284, offset = 0.0 },
                        unitWitsml = MassPerVolumeUom.lbPerGalUS
                    };
                    break;
                case UnitGroups.VolumeUom_SlurryVolume:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "bbl", factor = 158.987294928, offset = 0.0 },
                        unitWitsml = VolumeUom.bbl
                    };
                    break;
                case UnitGroups.MassPerVolumeUom_Density:
                    // Any setNr other than 0, not just 1, selects the lb/ft³ branch. For example,
                    // under imperial1, GetUnit(MassPerVolumeUom_Density, 2) returns unitWitsml
                    // MassPerVolumeUom.lbPerFt3 with factor 16.018463522.
                    if (setNr == 0) // Cement density / Water density
                    {
                        unitType = new UnitType()
                        {
                            unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DENSITY_UNIT),
                            unitOut = new UnitConverter.unitType() { name = "lb/gal", factor = 119.8264284, offset = 0.0 },
                            unitWitsml = MassPerVolumeUom.lbPerGalUS
                        };
                    }
                    else
                    {
                        unitType = new UnitType()
                        {
                            unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DENSITY_UNIT),
                            unitOut = new UnitConverter.unitType() { name = "lb/ft³", factor = 16.018463522, offset = 0.0 },
                            unitWitsml = MassPerVolumeUom.lbPerFt3
                        };
                    }
                    break;
                case UnitGroups.VolumePerVolumeUom_AdditiveVolConc:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_CONCENTRATION),
                        unitOut = new UnitConverter.unitType() { name = "gal/1000gal", factor = 1.0, offset = 0.0 },
                        unitWitsml = VolumePerVolumeUom.galUSPerMgal
                    };
                    break;
                case UnitGroups.MassUom_AdditiveWeight:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_WEIGHT),
                        unitOut = new UnitConverter.unitType() { name = "lb", factor = 453.59237, offset = 0.0 },
                        unitWitsml = MassUom.lb
                    };
                    break;
                case UnitGroups.VolumeUom_AdditiveVolume:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "gal", factor = 3.785411784, offset = 0.0 },
                        unitWitsml = VolumeUom.galUS
                    };
                    break;
                // Identical to MassUom_AdditiveWeight above: both convert to lb with factor
                // 453.59237 and report MassUom.lb.
                case UnitGroups.MassUom_ProppantWeight:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_WEIGHT),
                        unitOut = new UnitConverter.unitType() { name = "lb", factor = 453.59237, offset = 0.0 },
                        unitWitsml = MassUom.lb
                    };
                    break;
                case UnitGroups.MassPerTimeUom_AdditiveRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_MASS_FLOW_RATE),
                        unitOut = new UnitConverter.unitType() { name = "lb/min", factor = 0.453592, offset = 0.0 },
                        unitWitsml = MassPerTimeUom.lbPerMIN
                    };
                    break;
                case UnitGroups.VolumePerTimeUom_AdditiveRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "gal/min", factor = 3.785411784, offset = 0.0 },
                        unitWitsml = VolumePerTimeUom.galUSPerMIN
                    };
                    break;
                case UnitGroups.VolumePerTimeUom_SlurryRate:
                    unitType = new UnitType()
                    {
                        unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT),
                        unitOut = new UnitConverter.unitType() { name = "bbl/min", factor = 158.987294928, offset = 0.0 },
                        unitWitsml = VolumePerTimeUom.bblPerMIN
                    };
                    break;
            }
            return unitType;
        }

        /// <summary>
        /// Gets conversion unit from density to specific gravity.
        /// </summary>
        /// <returns></returns>
        public UnitType GetUnitDensityToSG()
        {
            UnitType unitType = null;
            // Ignores unitSystem: it returns the same S.G. output with factor 1000.0 in both
            // systems, and unitWitsml is always MassPerVolumeUom.lbPerGalUS.
            unitType = new UnitType()
            {
                unitIn = unitConverter.GetUnitParameters(dmslib.BottomHoleSettings.Units.CALC_DENSITY_UNIT),
                unitOut = new UnitConverter.unitType() { name = "S.G.", factor = 1000.0, offset = 0.0 },
                unitWitsml = MassPerVolumeUom.lbPerGalUS
            };
            return unitType;
        }

        /// <summary>
        /// Gets conversion unit between internal and WITSML unit
        /// </summary>
        /// <param name="unitGroup"></param>
        /// <param name="setNr"></param>
        /// <returns></returns>
        public UnitType GetUnit(UnitGroups unitGroup, int setNr = 0)
        {
            // Each call builds a new UnitType and repeats the converter lookups, and nothing is
            // cached, so a caller converting many values can keep and reuse the returned instance.
            UnitType unitType = null;
            // Example: with unitSystem imperial1, GetUnit(LengthUom_Diameter) returns unitOut
            // named inch with factor 0.0254 and unitWitsml LengthUom.inch; with metric1 the same
            // call returns the converter's mm unit and LengthUom.mm.
            if (unitSystem == UnitSystem.imperial1)
            {
                unitType = GetUnitImperial1(unitGroup, setNr);
            }
            else
            {
                // setNr is not passed on, so it has no effect in the metric system.
                unitType = GetUnitMetric1(unitGroup);
            }
            // Both tables cover all twelve UnitGroups members, so this throw is reached only for a
            // UnitGroups value cast from an integer outside the enum.
            if (unitType == null) throw new NotImplementedException("Unit not defined");
            return unitType;
        }
    }
}

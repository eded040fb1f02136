/*
 * Holds the design of a pumping schedule as plain data, with no logic of its own: each stage names
 * its fluid, proppant and additives and carries design totals, rates and proppant concentrations.
 */
using System.Collections.Generic;

namespace dmslib
{
    // Pumping schedule (design values in calculation units, BottomHoleSettings.Units).
    public class PumpingScheduleType
    {
        public enum AdditiveTypes { Liquid, Dry }
        public enum AdditiveUnits { HydrationUnit, ChemicalUnit, BlenderUnit }

        /// <summary>
        /// One additive of a stage with its design concentration, rate and stage total; Type and
        /// Unit take values of the two enums above.
        /// </summary>
        public class AdditiveType
        {
            public string Identifier;
            public string Name;
            public AdditiveTypes Type;
            public AdditiveUnits Unit;
            public int UnitId;
            public double ConcentrationDesign;
            public double RateDesign;
            public double StageTotalDesign;
        }

        // Name "-" = no proppant.
        public class ProppantType
        {
            public string Name = "-";
            public double SpecificGravity;
            public double BulkDensity;
        }

        public class PumpingStageType
        {
            public int StepNumber;
            public string Name;
            public FluidTableType.FluidType Fluid;
            public ProppantType Proppant;
            /// <summary>
            /// This field has no initializer, so it stays null until a caller sets it, and readers
            /// should allow for a stage without a list.
            /// </summary>
            public List<AdditiveType> Additives;
            public double JobSlurryTotalDesign;
            public double StepFluidTotalDesign;
            public double StepSlurryTotalDesign;
            public double StepProppantTotalDesign;
            public double SlurryFlowRateAverageDesign;
            public double ProppantRateAverageDesign;
            public double ProppantConcentrationStartDesign;
            public double ProppantConcentrationEndDesign;
            public double ProppantConcentrationAverageDesign;
        }
    }
}

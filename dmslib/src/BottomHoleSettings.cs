/*
 * Holds the bottom-hole program's settings: the fixed units its calculations use, and the display
 * units a user picks. Each display unit starts equal to the matching calculation unit, so display
 * and calculation agree until the user changes one. lockCreatingData is a plain flag with no logic
 * here.
 */
namespace dmslib
{
    // Settings of the wellbore / bottom-hole program.
    public class BottomHoleSettings
    {
        public enum Mode { Normal, Chart, View, Bhcp }

        // Internal calculation units (names in UnitConverter.txt).
        public static class Units
        {
            /// <summary>
            /// Depth and length share this one unit.
            /// </summary>
            public const string CALC_DEPTH_LEGTH_UNIT = "m";
            public const string CALC_INNER_DIAMETER_UNIT = "m";
            public const string CALC_DENSITY_UNIT = "kg/m³";
            public const string CALC_POLYMER_CONCENTRATION_UNIT = "kg/m³";
            public const string CALC_PROPPANT_CONC_UNIT = "kg/m³";
            public const string CALC_VOLUME_UNIT = "m³";
            public const string CALC_VOLUME_CONCENTRATION = "l/m³";
            public const string CALC_WEIGHT = "kg";
            public const string CALC_MASS_FLOW_RATE = "kg/min";
            public const string CALC_VOLUME_FLOW_RATE_UNIT = "m³/min";
            public const string CALC_PRESSURE_LOSS_UNIT = "bar/m";
            public const string CALC_VISCOSITY_CONS_INDEX_UNIT = "Pa·sⁿ";
        }

        // Display units chosen by the user.
        public class UnitsType
        {
            /// <summary>
            /// Each default is the calculation unit of the same quantity, so a new UnitsType starts
            /// with no difference between shown and computed units.
            /// </summary>
            public string DensityUnit = Units.CALC_DENSITY_UNIT;
            public string InnerDiameterUnit = Units.CALC_INNER_DIAMETER_UNIT;
            public string PolymerConcentrationUnit = Units.CALC_POLYMER_CONCENTRATION_UNIT;
            public string PressureLossUnit = Units.CALC_PRESSURE_LOSS_UNIT;
            public string ViscosityConsistencyIndexUnit = Units.CALC_VISCOSITY_CONS_INDEX_UNIT;
            public string VolumeFlowRateUnit = Units.CALC_VOLUME_FLOW_RATE_UNIT;
        }

        /// <summary>
        /// Created at construction, so units is never null unless a caller replaces it.
        /// </summary>
        public UnitsType units = new UnitsType();
        public bool lockCreatingData;
    }
}

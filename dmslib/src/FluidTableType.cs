/*
 * Data shapes for the fluids of a wellbore program. A FluidType holds a name, a description kind,
 * a list of rheology rows, a list of friction rows, two default factors and a density. The nested
 * row types have settable properties and parameterless constructors, so the lists can be filled
 * row by row and edited in place. Their constructors with arguments only copy values into the
 * properties and do no checks.
 */
using System.Collections.Generic;

namespace dmslib
{
    // Fluids of the wellbore program; rows are bound to DataGrids, so their members are properties.
    public class FluidTableType
    {
        public enum FluidDescriptions { RHEOLOGY_DATA, FRICTION_DATA }

        public class RheologyDataType
        {
            public double Cp { get; set; }
            public double Np { get; set; }
            public double Kvp { get; set; }
            public double Time { get; set; }

            public RheologyDataType() { }
            /// <summary>
            /// Stores the four values unchanged; no range or sign is enforced.
            /// </summary>
            public RheologyDataType(double cp, double np, double kvp, double time) { Cp = cp; Np = np; Kvp = kvp; Time = time; }
        }

        /// <summary>
        /// One friction row: a diameter plus three X/Y point pairs, kept as separate properties.
        /// </summary>
        public class FrictionDataType
        {
            public double Diameter { get; set; }
            public double P1X { get; set; }
            public double P1Y { get; set; }
            public double P2X { get; set; }
            public double P2Y { get; set; }
            public double P3X { get; set; }
            public double P3Y { get; set; }

            public FrictionDataType() { }
            public FrictionDataType(double d, double p1x, double p1y, double p2x, double p2y, double p3x, double p3y)
            {
                Diameter = d; P1X = p1x; P1Y = p1y; P2X = p2x; P2Y = p2y; P3X = p3x; P3Y = p3y;
            }
        }

        public class FluidType
        {
            public string Name { get; set; }
            public FluidDescriptions Description { get; set; }
            /// <summary>
            /// Starts as an empty list, so a fluid made with the parameterless constructor has both
            /// lists ready to add to without a null check.
            /// </summary>
            public List<RheologyDataType> RheologyData { get; set; } = new List<RheologyDataType>();
            public List<FrictionDataType> FrictionData { get; set; } = new List<FrictionDataType>();
            public double DefaultFactorXA { get; set; }
            public double DefaultFactorXB { get; set; }
            public double FluidDensity { get; set; }

            public FluidType() { }
            public FluidType(string name, FluidDescriptions description, List<RheologyDataType> rheology, List<FrictionDataType> friction, double a, double b, double density)
            {
                Name = name;
                Description = description;
                // A null argument becomes a new empty list, so both lists are non-null after this
                // constructor. A list that is passed in is stored as that same list object, so
                // later changes through either reference show up in both places.
                RheologyData = rheology ?? new List<RheologyDataType>();
                FrictionData = friction ?? new List<FrictionDataType>();
                DefaultFactorXA = a;
                DefaultFactorXB = b;
                FluidDensity = density;
            }
        }
    }
}

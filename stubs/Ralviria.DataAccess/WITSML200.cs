// Stand-in for the third-party WITSML data-object library Ralviria.DataAccess: the WITSML 2.0 data objects,
// components, measures and unit enums that WITSML uses. Plain XmlSerializer data classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Ralviria.DataAccess.WITSML200.ComponentSchemas;

namespace Ralviria.DataAccess.WITSML200
{
    internal static class Ns { public const string Witsml = "http://www.energistics.org/energyml/data/witsmlv2"; }

    [XmlType(Namespace = Ns.Witsml), XmlRoot(Namespace = Ns.Witsml)]
    public class WellboreGeometry
    {
        [XmlElement] public List<WellboreGeometrySection> WellboreGeometrySection { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml), XmlRoot(Namespace = Ns.Witsml)]
    public class StimJob
    {
        [XmlAttribute("schemaVersion")] public string SchemaVersion { get; set; }
        [XmlElement] public List<StimJobStage> JobStage { get; set; }
        public StimJobMaterialCatalog MaterialCatalog { get; set; }
    }
}

namespace Ralviria.DataAccess.WITSML200.ComponentSchemas
{
    // A value with its unit. The unit is whichever ReferenceData enum value (or text) the caller passes;
    // it is written as the unit symbol in the uom attribute.
    [XmlType(Namespace = Ns.Witsml)]
    public abstract class Measure
    {
        protected Measure() { }
        protected Measure(double value, object uom) { Value = value; Uom = uom; }
        [XmlText] public double Value { get; set; }
        [XmlIgnore] public object Uom { get; set; }
        [XmlAttribute("uom")]
        public string UomSymbol
        {
            get
            {
                if (!(Uom is Enum)) return Uom?.ToString();
                FieldInfo f = Uom.GetType().GetField(Uom.ToString());
                XmlEnumAttribute a = f?.GetCustomAttribute<XmlEnumAttribute>();
                return a != null ? a.Name : Uom.ToString();
            }
            set { Uom = value; }
        }
    }
    [XmlType(Namespace = Ns.Witsml)] public class LengthMeasure : Measure { public LengthMeasure() { } public LengthMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class VolumeMeasure : Measure { public VolumeMeasure() { } public VolumeMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class VolumePerTimeMeasure : Measure { public VolumePerTimeMeasure() { } public VolumePerTimeMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class MassPerVolumeMeasure : Measure { public MassPerVolumeMeasure() { } public MassPerVolumeMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class DimensionlessMeasure : Measure { public DimensionlessMeasure() { } public DimensionlessMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class MassMeasure : Measure { public MassMeasure() { } public MassMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class MassPerTimeMeasure : Measure { public MassPerTimeMeasure() { } public MassPerTimeMeasure(double value, object uom) : base(value, uom) { } }
    [XmlType(Namespace = Ns.Witsml)] public class VolumePerVolumeMeasure : Measure { public VolumePerVolumeMeasure() { } public VolumePerVolumeMeasure(double value, object uom) : base(value, uom) { } }

    [XmlType(Namespace = Ns.Witsml)]
    public class WellboreGeometrySection { public LengthMeasure InnerDiameterSection { get; set; } }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimJobStage
    {
        [XmlElement] public List<StimJobStep> JobStep { get; set; }
        public VolumeMeasure TotalVolume { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimJobStep
    {
        public int StepNumber { get; set; }
        public string StepName { get; set; }
        public StimFluid Fluid { get; set; }
        public VolumeMeasure FluidVolSlurry { get; set; }
        public VolumePerTimeMeasure AvgSlurryRate { get; set; }
        public MassPerVolumeMeasure StartProppantConcSurface { get; set; }
        public MassPerVolumeMeasure EndProppantConcSurface { get; set; }
        public MassPerVolumeMeasure AvgProppantConcSurface { get; set; }
        [XmlElement] public List<StimMaterialQuantity> MaterialUsed { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimFluid
    {
        public string Name { get; set; }
        public VolumeMeasure Volume { get; set; }
        public MassPerVolumeMeasure Density { get; set; }
        public DimensionlessMeasure SpecificGravity { get; set; }
        [XmlElement] public List<StimMaterialQuantity> AdditiveConcentration { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimMaterialQuantity
    {
        [XmlAttribute("uid")] public string Uid { get; set; }
        public MassMeasure Mass { get; set; }
        public MassPerTimeMeasure MassFlowRate { get; set; }
        public VolumePerVolumeMeasure VolumeConcentration { get; set; }
        public VolumeMeasure Volume { get; set; }
        public VolumePerTimeMeasure VolumetricFlowRate { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimJobMaterialCatalog
    {
        [XmlElement] public List<StimProppantAgent> ProppantAgents { get; set; }
        [XmlElement] public List<StimAdditive> Additives { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimProppantAgent
    {
        [XmlAttribute("uid")] public string Uid { get; set; }
        public string Name { get; set; }
        [XmlElement] public List<StimISO13503_2Properties> ISO13503_2Properties { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimISO13503_2Properties
    {
        public double? SpecificGravity { get; set; }
        public MassPerVolumeMeasure BulkDensity { get; set; }
    }

    [XmlType(Namespace = Ns.Witsml)]
    public class StimAdditive
    {
        [XmlAttribute("uid")] public string Uid { get; set; }
        public string Name { get; set; }
        public string Supplier { get; set; }
        public string SupplierCode { get; set; }
        public string Type { get; set; }
    }
}

namespace Ralviria.DataAccess.WITSML200.ReferenceData
{
    public enum LengthUom { [XmlEnum("m")] m, [XmlEnum("mm")] mm, [XmlEnum("ft")] ft, [XmlEnum("in")] inch }
    public enum MassPerVolumeUom { [XmlEnum("kg/m3")] kgPerM3, [XmlEnum("lbm/gal[US]")] lbPerGalUS, [XmlEnum("lbm/ft3")] lbPerFt3 }
    public enum VolumeUom { [XmlEnum("m3")] m3, [XmlEnum("L")] l, [XmlEnum("bbl")] bbl, [XmlEnum("gal[US]")] galUS }
    public enum VolumePerVolumeUom { [XmlEnum("L/m3")] lPerM3, [XmlEnum("0.001 gal[US]/gal[US]")] galUSPerMgal }
    public enum MassUom { [XmlEnum("kg")] kg, [XmlEnum("lbm")] lb }
    public enum MassPerTimeUom { [XmlEnum("kg/min")] kgPerMIN, [XmlEnum("lbm/min")] lbPerMIN }
    public enum VolumePerTimeUom { [XmlEnum("L/min")] lPerMIN, [XmlEnum("m3/min")] m3PerMIN, [XmlEnum("gal[US]/min")] galUSPerMIN, [XmlEnum("bbl/min")] bblPerMIN }
    public enum DimensionlessUom { [XmlEnum("Euc")] Item01 }
}

// Stand-in for the third-party WITSML data-object library Ralviria.DataAccess: the WITSML 1.3.1 support
// types (time stamp, name reference, measures, OTDR reason) that the generated ComponentSchemas classes use.
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Ralviria.DataAccess.WITSML131.ReferenceData
{
    [XmlType(Namespace = "http://www.witsml.org/schemas/131")]
    public enum OTDRReason
    {
        [XmlEnum("pre-installation")] PreInstallation,
        [XmlEnum("post-installation")] PostInstallation,
        [XmlEnum("DTS run")] DTSRun,
        [XmlEnum("other")] Other
    }
}

namespace Ralviria.DataAccess.WITSML131.ComponentSchemas
{
    // A date and time, written as ISO 8601 text.
    public struct Timestamp : IXmlSerializable
    {
        public Timestamp(DateTimeOffset value) { Value = value; }
        public DateTimeOffset Value { get; set; }
        public XmlSchema GetSchema() => null;
        public void ReadXml(XmlReader reader) { Value = DateTimeOffset.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture); }
        public void WriteXml(XmlWriter writer) { writer.WriteString(Value.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture)); }
    }

    [XmlType(Namespace = "http://www.witsml.org/schemas/131")]
    public class RefNameString
    {
        [XmlText] public string Value { get; set; }
        [XmlAttribute("uidRef")] public string UidRef { get; set; }
    }

    // A value with its unit symbol.
    [XmlType(Namespace = "http://www.witsml.org/schemas/131")]
    public abstract class Measure
    {
        [XmlText] public double Value { get; set; }
        [XmlAttribute("uom")] public string Uom { get; set; }
    }
    [XmlType(TypeName = "lengthMeasure", Namespace = "http://www.witsml.org/schemas/131")] public class LengthMeasure : Measure { }
    [XmlType(TypeName = "velocityMeasure", Namespace = "http://www.witsml.org/schemas/131")] public class VelocityMeasure : Measure { }
    [XmlType(TypeName = "pressureMeasure", Namespace = "http://www.witsml.org/schemas/131")] public class PressureMeasure : Measure { }
    [XmlType(TypeName = "thermodynamicTemperatureMeasure", Namespace = "http://www.witsml.org/schemas/131")] public class ThermodynamicTemperatureMeasure : Measure { }
}

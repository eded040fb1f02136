// Stand-in for the third-party WITSML data-object library Ralviria.DataAccess: the file writer and the
// validation types. Writes a data object as XML with XmlSerializer.
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Ralviria.DataAccess
{
    public static class RalviriaFile
    {
        public static void WriteFile(string path, object obj, bool indent)
        {
            // Without an XmlRoot the root element takes the default namespace: give it the type's own.
            var serializer = new XmlSerializer(obj.GetType(), ((XmlTypeAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(XmlTypeAttribute)))?.Namespace);
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = indent }))
                serializer.Serialize(writer, obj);
        }
    }
}

namespace Ralviria.DataAccess.Validation
{
    public interface IUniqueId { string Uid { get; set; } }
    public interface IDataObject { }
    [AttributeUsage(AttributeTargets.Property)] public class ComponentElementAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class RecurringElementAttribute : Attribute { }
}

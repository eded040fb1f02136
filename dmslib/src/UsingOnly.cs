// Types that only `using` lines of the parts name; nothing from them is called.
namespace dmslib
{
    public static class SpecialEventAnnotationType { }
    public static class FunctionKeySettingsType { }
    public static class FilterRecordTypeEnum { }
}
namespace dmslib.ICPCON
{
    internal static class Placeholder { }
}
namespace dct
{
    public class DateFormat { }
    public class ByteArraySerializeHelper { }
}

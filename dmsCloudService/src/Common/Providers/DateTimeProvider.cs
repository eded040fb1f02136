using System;

namespace dmsCloudService.Common.Providers
{
    public static class DateTimeProvider
    {
        // UTC to local offset at the given time (now when null).
        public static TimeSpan GetOffset(DateTime? dateTime) => TimeZoneInfo.Local.GetUtcOffset(dateTime ?? DateTime.Now);

        public static string Format(DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }
}

/*
 * Holds the process start time in UTC, which Main sets.
 */
using System;

namespace dmsCloudService.Helpers
{
    public class StartupHelper
    {
        public static DateTime StartupTime { get; set; }

        public StartupHelper()
        {

        }
    }
}

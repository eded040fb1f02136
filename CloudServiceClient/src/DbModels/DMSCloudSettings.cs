namespace CloudServiceClient.DbModels
{
    /// <summary>
    /// Cloud export settings of DMS (stored in the DMS cloud settings file).
    /// </summary>
    public class DMSCloudSettings
    {
        public static int[] LAST_DAYS = { 1, 7, 14, 30 };
        public bool PublicServerEnabled;
        public bool PublicServerAutoExport;
        public bool PublicServerAutoExportOfflineJobs;
        public int PublicServerExportOfflineJobsMaxDays = 7;
    }
}

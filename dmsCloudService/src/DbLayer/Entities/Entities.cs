/*
 * Plain records that the repositories read from the local database and pass on to the cloud
 * client. Job.IsLive is derived: it is true when the job has no stop time. Event.EventType holds
 * the enum name the query asked for.
 */
using System;

namespace dmsCloudService.DbLayer.Entities
{
    public class Job
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? StopDateTime { get; set; }
        public bool IsLive { get; set; }
    }

    public class Unit
    {
        public string Connection { get; set; }
        public string Name { get; set; }
    }

    public class Channel
    {
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Unit { get; set; }
        // Set from the export settings; not stored.
        public bool RequiresSpecialPrivileges { get; set; }
    }

    public class Event
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string EventType { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Compared against the since argument of the Newer queries, which return only rows
        /// strictly later than it.
        /// </summary>
        public DateTime ModificationDateTimeUTC { get; set; }
    }

    public class JobProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Same role as on Event: the high-water mark for the job property query.
        /// </summary>
        public DateTime ModificationDateTimeUTC { get; set; }
    }
}

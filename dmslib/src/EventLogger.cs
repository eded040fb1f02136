/*
 * Reads and writes the events of one job, named by identifier, in the JobEvents table of the
 * database that the ip's connection string points to. ToEvents turns rows into EventType objects.
 * UpdateEvent inserts or updates by databaseID. Deleting only sets a flag through the same path,
 * so readers get deleted rows and must filter them out. The static helpers work on lists already
 * read: AssignEventIDs numbers them by position and GetActiveEvents picks the alarms still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace dmslib
{
    // Events of a job: rows of the table JobEvents (dmslib.sql) on the job's server.
    public class EventLogger
    {
        public class EventType
        {
            public enum Types { None, Info, Warning, Alarm, Alert }
            public enum States { Normal, Threshold }

            public int databaseID;
            public string eventID;
            public int eventNumber;
            public DateTime Datetime;
            public DateTime ModificationDateTimeUTC;
            public string Text;
            public string SenderName;
            public Types TypeOfEvent;
            public States EventState;
            public bool Deleted;
            public bool IsReadOnly;
        }

        /// <summary>
        /// The names match the row fields that ToEvents reads; Substring(4) drops "Id, " so the
        /// insert's column list lines up with its VALUES.
        /// </summary>
        private const string COLUMNS = "Id, Datetime, ModificationDateTimeUTC, Text, SenderName, TypeOfEvent, EventState, Deleted, IsReadOnly";
        private string identifier;
        private string connectionString;
        private string table;

        public EventLogger(string identifier, MainData mainData, string ip)
        {
            this.identifier = identifier;
            connectionString = DB.GetConnectionString(ip, mainData);
            table = DB.T(mainData.SQLDatabaseName, "JobEvents");
        }

        /// <summary>
        /// Type and state are cast from the stored integers without a range check.
        /// </summary>
        internal static List<EventType> ToEvents(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => new EventType
            {
                databaseID = Convert.ToInt32(r["Id"]),
                Datetime = DB.ToDateTime(r["Datetime"]),
                ModificationDateTimeUTC = DB.ToDateTime(r["ModificationDateTimeUTC"]),
                Text = Convert.ToString(r["Text"]),
                SenderName = Convert.ToString(r["SenderName"]),
                TypeOfEvent = (EventType.Types)Convert.ToInt32(r["TypeOfEvent"]),
                EventState = (EventType.States)Convert.ToInt32(r["EventState"]),
                Deleted = Convert.ToBoolean(r["Deleted"]),
                IsReadOnly = Convert.ToBoolean(r["IsReadOnly"])
            }).ToList();
        }

        // Events changed after since (default = all), by databaseID; deleted ones come with Deleted = true.
        public bool TryGetSavedEvents(out List<EventType> events, DateTime since, bool b)
        {
            // Any failure gives an empty list and false, so callers tell an error from "no events"
            // only by the return value.
            try
            {
                // A default since is replaced by 1753-01-01, the smallest SQL Server datetime, so
                // every row of the job is returned.
                events = ToEvents(DB.Select(connectionString, "SELECT " + COLUMNS + " FROM " + table +
                    " WHERE Identifier = @id AND ModificationDateTimeUTC > @since ORDER BY Id", "@id", identifier, "@since", since == default(DateTime) ? new DateTime(1753, 1, 1) : since));
                return true;
            }
            catch { events = new List<EventType>(); return false; }
        }

        // Writes the event (a new one, databaseID 0, is inserted and gets its id) and stamps the modification time.
        public void UpdateEvent(EventType ev)
        {
            // Stamped before the arguments are built, so @m writes the new time and the object
            // keeps it too.
            ev.ModificationDateTimeUTC = DateTime.UtcNow;
            object[] args = { "@id", identifier, "@dt", ev.Datetime, "@m", ev.ModificationDateTimeUTC, "@t", ev.Text, "@s", ev.SenderName,
                "@te", (int)ev.TypeOfEvent, "@es", (int)ev.EventState, "@d", ev.Deleted, "@r", ev.IsReadOnly, "@dbid", ev.databaseID };
            // A new event gets its id through OUTPUT INSERTED.Id, so a second call on the same
            // object updates instead of inserting again; updates also match Identifier, so another
            // job's row with that Id is untouched.
            if (ev.databaseID == 0)
                ev.databaseID = Convert.ToInt32(DB.Scalar(connectionString, "INSERT INTO " + table + " (Identifier, " + COLUMNS.Substring(4) +
                    ") OUTPUT INSERTED.Id VALUES (@id, @dt, @m, @t, @s, @te, @es, @d, @r)", args));
            else
                DB.Execute(connectionString, "UPDATE " + table + " SET Datetime = @dt, ModificationDateTimeUTC = @m, Text = @t, SenderName = @s, TypeOfEvent = @te, " +
                    "EventState = @es, Deleted = @d, IsReadOnly = @r WHERE Id = @dbid AND Identifier = @id", args);
        }

        public void DeleteEvent(EventType ev)
        {
            // The row stays with Deleted = true and a new modification time, so a later
            // TryGetSavedEvents with since returns it as deleted.
            ev.Deleted = true;
            UpdateEvent(ev);
        }

        public static void AssignEventIDs(List<EventType> events)
        {
            // Numbers follow list position: the third event gets eventNumber 2 and eventID "3".
            for (int i = 0; i < events.Count; i++)
            {
                events[i].eventNumber = i;
                events[i].eventID = (i + 1).ToString();
            }
        }

        // Alarms and alerts over threshold that no later Normal event of the same sender and type has ended.
        public static List<EventType> GetActiveEvents(List<EventType> events)
        {
            // "Later" means later in the list, not by Datetime. Example: Alarm/Threshold from A,
            // then Alarm/Normal from A leaves nothing active, but a later Alert/Normal from A
            // would not end the alarm.
            return events.Where((e, i) => !e.Deleted && (e.TypeOfEvent == EventType.Types.Alarm || e.TypeOfEvent == EventType.Types.Alert)
                && e.EventState == EventType.States.Threshold
                && !events.Skip(i + 1).Any(x => !x.Deleted && x.SenderName == e.SenderName && x.TypeOfEvent == e.TypeOfEvent && x.EventState == EventType.States.Normal)).ToList();
        }
    }
}

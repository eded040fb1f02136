/*
 * Implements the read-only repositories on SqlDatabase.Query, which takes SQL with named
 * parameters and yields rows indexed by column name. Each repository builds its SELECT, aliasing
 * columns where the table's names differ from the entity's, and maps the rows into entities.
 * ChannelDataRepository returns the raw rows instead, since its columns depend on which channels
 * are requested. Every value reaches the SQL as a parameter except the channel column names and
 * the data table name, which come from SqlDatabase.Quote and DataTableName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;

namespace dmsCloudService.DbLayer.Repositories
{
    public class JobRepository : IJobRepository
    {
        /// <summary>
        /// Shared by every job query, which appends its own WHERE and ORDER BY parts.
        /// </summary>
        private const string Select = "SELECT [Identifier], [Name], [StartJob], [StopJob] FROM [JobList]";
        private readonly SqlDatabase db;

        public JobRepository(SqlDatabase db) => this.db = db;

        public async Task<Job> GetJobByIdentifier(string identifier) =>
            (await Read(Select + " WHERE [Identifier] = @id", ("@id", identifier))).FirstOrDefault();

        public async Task<IEnumerable<Job>> GetNewerJobsByIdentifier(string identifier) =>
            await Read(Select + " WHERE [Id] > (SELECT [Id] FROM [JobList] WHERE [Identifier] = @id) ORDER BY [Id]", ("@id", identifier));

        public async Task<IEnumerable<Job>> GetLiveJobs() => await Read(Select + " WHERE [StopJob] IS NULL ORDER BY [Id] DESC");

        public async Task<IEnumerable<Job>> GetAllJobsDescendingOrder() => await Read(Select + " ORDER BY [Id] DESC");

        public async Task<IEnumerable<Job>> GetJobsByIdentifiersDescendingOrder(IEnumerable<string> identifiers)
        {
            // Materialized once so the placeholder names and the values line up by index. For
            // example, ["A", "B"] gives "IN (@id0, @id1)" with @id0 = A and @id1 = B.
            var ids = identifiers.ToList();
            var names = ids.Select((_, i) => "@id" + i).ToList();
            return await Read(Select + $" WHERE [Identifier] IN ({string.Join(", ", names)}) ORDER BY [Id] DESC",
                ids.Select((id, i) => (names[i], (object)id)).ToArray());
        }

        /// <summary>
        /// Shared mapper for every job query. IsLive is true exactly when the row's StopJob value
        /// is null.
        /// </summary>
        private async Task<List<Job>> Read(string sql, params (string, object)[] parameters) =>
            (await db.Query(sql, parameters)).Select(r => new Job
            {
                Identifier = (string)r["Identifier"],
                Name = (string)r["Name"],
                StartDateTime = (DateTime?)r["StartJob"],
                StopDateTime = (DateTime?)r["StopJob"],
                IsLive = r["StopJob"] == null
            }).ToList();
    }

    public class UnitRepository : IUnitRepository
    {
        private readonly SqlDatabase db;

        public UnitRepository(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<Unit>> GetUnitsByJobIdentifier(string jobIdentifier) =>
            await Read("SELECT [Connection], [Name] FROM [JobUnits] WHERE [Identifier] = @id", ("@id", jobIdentifier));

        public async Task<Unit> GetUnitByJobIdentifierAndConnection(string jobIdentifier, string connection) =>
            (await Read("SELECT [Connection], [Name] FROM [JobUnits] WHERE [Identifier] = @id AND [Connection] = @c", ("@id", jobIdentifier), ("@c", connection))).FirstOrDefault();

        private async Task<List<Unit>> Read(string sql, params (string, object)[] parameters) =>
            (await db.Query(sql, parameters)).Select(r => new Unit { Connection = (string)r["Connection"], Name = (string)r["Name"] }).ToList();
    }

    public class ChannelRepository : IChannelRepository
    {
        /// <summary>
        /// Both channel queries share this filter, and the by-name query only adds a Name
        /// condition.
        /// </summary>
        private const string Select = "SELECT [Name], [NameUser], [Unit] FROM [JobChannels] WHERE [Identifier] = @id AND [UnitConnection] = @c";
        private readonly SqlDatabase db;

        public ChannelRepository(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<Channel>> GetUnitChannels(string jobIdentifier, string unitConnection) =>
            await Read(Select, ("@id", jobIdentifier), ("@c", unitConnection));

        public async Task<Channel> GetUnitChannelByName(string jobIdentifier, string unitConnection, string name) =>
            (await Read(Select + " AND [Name] = @n", ("@id", jobIdentifier), ("@c", unitConnection), ("@n", name))).FirstOrDefault();

        private async Task<List<Channel>> Read(string sql, params (string, object)[] parameters) =>
            (await db.Query(sql, parameters)).Select(r => new Channel { Name = (string)r["Name"], NameUser = (string)r["NameUser"], Unit = (string)r["Unit"] }).ToList();
    }

    public class ChannelDataRepository : IChannelDataRepository
    {
        private readonly SqlDatabase db;

        public ChannelDataRepository(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<dynamic>> GetDataByChannelNames(string jobIdentifier, string unitConnection, IEnumerable<string> channelNames, string lastProcessed)
        {
            // Each name is quoted and prefixed with a comma. So channels T1 and T2 add ", " +
            // Quote(T1) + ", " + Quote(T2) after [DateTime]. With no channels, only ID and
            // DateTime are selected.
            var columns = string.Concat(channelNames.Select(c => ", " + SqlDatabase.Quote(c)));
            // Without lastProcessed the whole table is read, and with it only strictly later rows.
            // Ordering by Id after DateTime keeps rows with equal timestamps in a fixed order.
            var sql = $"SELECT [Id] AS [ID], [DateTime]{columns} FROM {SqlDatabase.DataTableName(jobIdentifier, unitConnection)}"
                + (lastProcessed == null ? "" : " WHERE [DateTime] > @last") + " ORDER BY [DateTime], [Id]";
            // The @last parameter is always passed, with a null value when the WHERE clause does
            // not use it. The string is parsed with DateTime.Parse under the current culture.
            return await db.Query(sql, ("@last", lastProcessed == null ? null : (object)DateTime.Parse(lastProcessed)));
        }
    }

    public class EventRepository : IEventRepository
    {
        private readonly SqlDatabase db;

        public EventRepository(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<Event>> GetNewerEventsByJobIdentifierAndType(string jobIdentifier, EventType eventType, DateTime since) =>
            (await db.Query("SELECT [Id], [Datetime] AS [DateTime], [TypeOfEvent], [Text], [ModificationDateTimeUTC] FROM [JobEvents] WHERE [Identifier] = @id AND [TypeOfEvent] = @t AND [ModificationDateTimeUTC] > @since ORDER BY [ModificationDateTimeUTC]",
                ("@id", jobIdentifier), ("@t", (int)eventType), ("@since", since)))
            .Select(r => new Event { Id = (int)r["Id"], DateTime = (DateTime)r["DateTime"], EventType = eventType.ToString(), Text = (string)r["Text"], ModificationDateTimeUTC = (DateTime)r["ModificationDateTimeUTC"] }).ToList();
    }

    public class JobPropertyRepository : IJobPropertyRepository
    {
        private readonly SqlDatabase db;

        public JobPropertyRepository(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<JobProperty>> GetNewerByJobIdentifier(string jobIdentifier, DateTime since) =>
            (await db.Query("SELECT [PropertyName] AS [Name], [PropertyValue] AS [Value], [ModificationDateTimeUTC] FROM [JobProperties] WHERE [Identifier] = @id AND [ModificationDateTimeUTC] > @since ORDER BY [ModificationDateTimeUTC]",
                ("@id", jobIdentifier), ("@since", since)))
            .Select(r => new JobProperty { Name = (string)r["Name"], Value = (string)r["Value"], ModificationDateTimeUTC = (DateTime)r["ModificationDateTimeUTC"] }).ToList();
    }

    public class AggregationRepository : IAggregationRepository
    {
    }
}

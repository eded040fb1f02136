/*
 * Read-only queries over the local job database: jobs, their units and channels, the measured rows
 * of a unit, and events and job properties changed since a given time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Entities;

namespace dmsCloudService.DbLayer.Repositories.Interfaces
{
    public interface IJobRepository
    {
        Task<Job> GetJobByIdentifier(string identifier);
        /// <summary>
        /// Returns jobs added after the given one, oldest first. An unknown identifier gives none.
        /// </summary>
        Task<IEnumerable<Job>> GetNewerJobsByIdentifier(string identifier);
        /// <summary>
        /// Returns jobs without a stop time, newest first.
        /// </summary>
        Task<IEnumerable<Job>> GetLiveJobs();
        Task<IEnumerable<Job>> GetAllJobsDescendingOrder();
        Task<IEnumerable<Job>> GetJobsByIdentifiersDescendingOrder(IEnumerable<string> identifiers);
    }

    public interface IUnitRepository
    {
        Task<IEnumerable<Unit>> GetUnitsByJobIdentifier(string jobIdentifier);
        /// <summary>
        /// Null when no unit matches. GetUnitChannelByName behaves the same way.
        /// </summary>
        Task<Unit> GetUnitByJobIdentifierAndConnection(string jobIdentifier, string connection);
    }

    public interface IChannelRepository
    {
        Task<IEnumerable<Channel>> GetUnitChannels(string jobIdentifier, string unitConnection);
        Task<Channel> GetUnitChannelByName(string jobIdentifier, string unitConnection, string name);
    }

    public interface IChannelDataRepository
    {
        // Rows newer than lastProcessed (local time "yyyy-MM-dd HH:mm:ss.fff"), ascending; each an
        // IDictionary<string, object> with "ID", "DateTime" and one entry per channel.
        Task<IEnumerable<dynamic>> GetDataByChannelNames(string jobIdentifier, string unitConnection, IEnumerable<string> channelNames, string lastProcessed);
    }

    public interface IEventRepository
    {
        /// <summary>
        /// Only rows strictly later than since, in ascending modification time.
        /// </summary>
        Task<IEnumerable<Event>> GetNewerEventsByJobIdentifierAndType(string jobIdentifier, EventType eventType, DateTime since);
    }

    public interface IJobPropertyRepository
    {
        /// <summary>
        /// Same rule as the event query: only rows modified after since, oldest first.
        /// </summary>
        Task<IEnumerable<JobProperty>> GetNewerByJobIdentifier(string jobIdentifier, DateTime since);
    }

    public interface IAggregationRepository
    {
    }
}

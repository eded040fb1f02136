/*
 * Declares AutoMapper maps between database entities, cloud API responses, request objects and
 * settings or response types; members not configured explicitly are matched by name between source
 * and destination.
 */
using AutoMapper;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using System.Collections.Generic;
namespace dmsCloudService.Mapping
{
    public class MappingProfile : Profile
    {

        public MappingProfile()
        {
            // Names differ between entity and response, and IsDisabled is the inverse of IsLive.
            CreateMap<Job, JobResponse>()
                .ForMember(x => x.StartTime, y => y.MapFrom(z => z.StartDateTime))
                .ForMember(x => x.StopTime, y => y.MapFrom(z => z.StopDateTime))
                .ForMember(x => x.IsDisabled, y => y.MapFrom(z => !z.IsLive));
            CreateMap<Unit, UnitResponse>();
            CreateMap<Channel, ChannelResponse>();
            CreateMap<Channel, ExportChannelResponse>();
            // Runs the other way from the entity-to-response maps, turning a cloud channel
            // response into a Channel entity.
            CreateMap<CloudChannelResponse, Channel>();
            // Same-type maps are used for copying objects through the mapper rather than
            // converting them.
            CreateMap<ExportChannel, ExportChannel>();
            CreateMap<ChannelResponse, ChannelResponse>();
            CreateMap<SelectChannelsRequest, ExportUnitSettings>();
            CreateMap<ExportSettings, ExportSettings>();
            CreateMap<SelectChannelsRequest, SelectChannelsResponse>();
            // Name-matched members of the full export job response are copied into its shorter
            // form.
            CreateMap<ExportJobResponse, ExportJobResponseShort>();
        }
    }
}

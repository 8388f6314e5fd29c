/*
 * AutoMapper maps for SharePoint sites and their usage. SystemName on the DTO and Name on the site
 * map to each other both ways. The other maps go member by member, except that a usage DTO
 * converts to a server by returning its Server.
 */
using AutoMapper;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;

namespace BRARENEX.Workflow.Apis.Models.SharePoint
{
    public class SharePointMappingProfile : Profile
    {
        public SharePointMappingProfile()
        {
            CreateMap<SharePointSiteDto, SharePointSite>().ForMember(s => s.Name, o => o.MapFrom(d => d.SystemName));
            CreateMap<SharePointSite, SharePointSiteDto>().ForMember(d => d.SystemName, o => o.MapFrom(s => s.Name));
            CreateMap<SharePointSubSiteDto, SharePointSite>();
            CreateMap<ServerResourceUsageDto, SharePointSiteStats>();
            CreateMap<ServerResourceUsageDto, DAL.Models.Server>().ConvertUsing(r => r.Server);
        }
    }
}

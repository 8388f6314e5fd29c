/*
 * Answers report and lookup queries about managed servers, server roles and licences, mostly from
 * DataStore. A few answers are read live: role settings from ManagedServers, dial plans and
 * registrar pools through the Skype transactions, and policies from the Exchange role. Most
 * methods are independent queries. GetServerResourseReport also writes, keeping one usage report
 * per report type and object id and overwriting it with each live one. One class serves three
 * interfaces, so a single instance backs resource reports, role queries and server lists.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Provisioning.Endpoints.Base;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Licensing;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.ServerInfo;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.ServerRoles.LicenseInformation;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The managed servers, their roles and licences, and what organizations keep on them.
    /// </summary>
    public class ServerResourcesReportTransaction : IServerResourcesReportTransaction, IServerRoleTransaction, IServersTransaction
    {
        public List<ServerResourceReportDto> GetOrganizationServerResources(int organizationId, int? conditionalApiUserId, CustomerSettingDto systemSettings)
        {
            // One row per role AssignedRoles gives for the organization; the server name is filled
            // only when the customer settings allow showing names, and is left empty otherwise.
            return Organizations.AssignedRoles(Organizations.Find(organizationId, conditionalApiUserId))
                .Select(r => new ServerResourceReportDto
                {
                    RoleName = r.Name,
                    ServerName = systemSettings.ShowServerNames ? DataStore.Find<Server>(r.ServerId ?? 0).Name : "",
                    ObjectCount = r.ResourceCount
                }).ToList();
        }

        public ServerRoleResourcesDto GetServerRoleResources(int serverId, int serverRoleId)
        {
            // Licences of exactly that server and role pair.
            return new ServerRoleResourcesDto
            {
                Licenses = DataStore.Where<RoleLicenseDto>(l => l.ServerId == serverId && l.ServerRoleId == serverRoleId)
            };
        }

        public ServerRolesListDto GetServerRolesList(int? conditionalApiUserId, int customerId, string searchTerm, string filterType, int pageNo, int pageSize)
        {
            var roles = DataStore.Where<ServerRoleDto>(r => r.Name.Matches(searchTerm));
            // TotalCount counts every match of the search term before paging.
            return new ServerRolesListDto { ServerRolesList = roles.Page(pageNo, pageSize), TotalCount = roles.Count };
        }

        public Server GetServer(int serverId)
        {
            return DataStore.Find<Server>(serverId);
        }

        public EndpointResult ValidateServerRole(int virtualMachineId, List<int> roleIds)
        {
            // Fails when any requested role id appears on more than one ServerRoleDto record, e.g.
            // the same role id on two servers; an empty list is Success.
            return roleIds.Any(id => DataStore.Where<ServerRoleDto>(r => r.ServerRoleId == id).Count > 1)
                ? EndpointResult.RoleUsedMultipleTime
                : EndpointResult.Success;
        }

        public IEnumerable<ServerInfoDto> GetServersInfo(ServerInfoDto serverInfo)
        {
            // A null filter becomes an empty one, so the filter's fields below are read without a
            // null check.
            serverInfo = serverInfo ?? new ServerInfoDto();
            return DataStore.Where<Server>(s => s.Name.Matches(serverInfo.Name) && s.IpAddress.Matches(serverInfo.IpAddress))
                .Select(s => new ServerInfoDto
                {
                    Id = s.Id,
                    Name = s.Name,
                    HostName = s.HostName,
                    IpAddress = s.IpAddress,
                    Roles = DataStore.Where<ServerRoleDto>(r => r.ServerId == s.Id).Select(r => r.Name).ToList()
                }).ToList();
        }

        /// <summary>
        /// A live report is collected now from the server and kept; when the server gives none,
        /// a recent one is the last kept. Null when there is neither.
        /// </summary>
        public ServerResourceUsageDto GetServerResourseReport(int id, ReportTypeSettings reportType, bool live = true, CollectorSettings collector = CollectorSettings.None, bool recent = false)
        {
            // The kept report is keyed by report type and object id; it is read first so it can
            // serve as the fallback or be overwritten.
            var kept = DataStore.Find<ServerResourceUsageDto>(r => r.ReportType == reportType && r.ObjectId == id);
            // The live report comes only from SharePointSiteTransaction.Usage; live false skips
            // collection altogether.
            var report = live ? SharePointSiteTransaction.Usage(id) : null;
            if (report == null)
            {
                // With no live report, the kept one is returned only when recent is true;
                // otherwise the result is null.
                return recent ? kept : null;
            }
            if (kept == null)
            {
                // The first report for this key is inserted; later ones take the kept Id and
                // overwrite it, so a single report per type and object remains.
                return DataStore.Insert(report);
            }
            report.Id = kept.Id;
            DataStore.Update(report);
            return report;
        }

        /// <summary>
        /// The roles and user slots the owner is given on the server, with the SharePoint users its
        /// organizations have there.
        /// </summary>
        public ServerResourcesReportSearchResultDto GetServerResourcesReport(string hcUserName, int ownerId, int serverId)
        {
            var organizationIds = DataStore.Where<OrganizationDto>(o => o.OwnerId == ownerId).Select(o => o.Id).ToList();
            var siteIds = DataStore.Where<SharePointSite>(s => s.ServerId == serverId && organizationIds.Contains(s.OrganizationId)).Select(s => s.Id).ToList();
            // Counts the SharePoint users on sites of this server that belong to any of the
            // owner's organizations; e.g. two such sites with 3 and 4 users give 7.
            var used = DataStore.Where<SharePointUserDto>(u => siteIds.Contains(u.SiteId)).Count;
            var resources = DataStore.Where<ServerResourceDto>(r => r.OwnerId == ownerId && r.ServerId == serverId);
            // The same total is set on every resource row, not split between them.
            resources.ForEach(r => r.UserUsedCount = used);
            return new ServerResourcesReportSearchResultDto
            {
                Roles = DataStore.Where<RolesListDto>(r => r.OwnerId == ownerId && r.ServerId == serverId),
                Resources = resources
            };
        }

        public UserInformationEntity GetProvisionedServerAsync(int serverId)
        {
            var server = GetServer(serverId);
            // The user information is built from the server's stored user name and password.
            return InformationHelper.GetUserInformationEntity(server.UserName, server.Password);
        }

        /// <summary>
        /// The dial plans of the Skype server, numbered from 1 in the server's order; the first is the primary.
        /// </summary>
        public DialPlanListResult ListDialPlansByOrgId(int organizationId)
        {
            // DialPlanId is the position plus 1, so the ids follow the server's listing order; the
            // organization id is only copied onto each entry and does not filter the list.
            return new DialPlanListResult
            {
                ListDialPlans = new SkypeDialPlanPolicyTransaction().List(SkypeServerTransaction.RoleId())
                    .Select((d, i) => new SkypeDialPlanDto { DialPlanId = i + 1, OrganizationId = organizationId, Name = d.Name, IsPrimaryPool = i == 0 }).ToList()
            };
        }

        /// <summary>
        /// The registrar pools given to the organization's owner, by the id of that grant; the first
        /// given is the primary, and a pool still on the Skype server is verified.
        /// </summary>
        public RegistrarPoolListResult ListRegistrarPoolsByOrgId(int organizationId)
        {
            var organization = DataStore.Find<OrganizationDto>(organizationId);
            // Assignments match on the organization's owner and Kind 'Registrar'; an unknown
            // organization makes the predicate false for all and the list empty. Id and
            // HostingProviderId both take the assignment's id, and the first in DataStore order is
            // primary. A pool is verified when a CsService named 'Registrar:<pool name>' is found.
            return new RegistrarPoolListResult
            {
                ListRegistrarPools = DataStore.Where<SkypeUserAssignmentDto>(a => organization != null && a.UserId == organization.OwnerId && a.Kind == "Registrar")
                    .Select((a, i) => new SkypeRegistrarPoolDto { Id = a.Id, OrganizationId = organizationId, Fqdn = a.Name, HostingProviderId = a.Id, IsPrimaryPool = i == 0,
                                                                  IsVerified = SkypeServerTransaction.Find("CsService", a.Kind + ":" + a.Name) != null }).ToList()
            };
        }

        public ServerRoleDto GetValidLicenseInformation(int serverRoleId)
        {
            var role = DataStore.Find<ServerRoleDto>(serverRoleId);
            // Null for an unknown role or one with no licence rows; otherwise a null
            // LicenseInformationDto is replaced by an empty one, so a returned role always carries
            // one.
            if (role == null || !DataStore.Where<RoleLicenseDto>(l => l.ServerRoleId == role.Id).Any())
            {
                return null;
            }
            role.LicenseInformationDto = role.LicenseInformationDto ?? new LicenseInformationDto();
            return role;
        }

        public ProcessResult<ServerRoleDto> GetServerByRoleIdSettings(int organizationId, int serverRoleId)
        {
            // Called only for the checks Find makes; its result is not used.
            Organizations.Find(organizationId, null);
            // Looked up by ServerRoleId, not by record Id; the record's Id is then copied to
            // ResourceId.
            var role = DataStore.Find<ServerRoleDto>(r => r.ServerRoleId == serverRoleId);
            if (role == null)
            {
                throw new SystemLevelException("Server role not found.", ErrorCodes.NotFound);
            }
            // The server is chosen by the role's name. IpAddress is filled from the server's
            // HostName, and the server's credentials are copied onto the returned role.
            var server = ManagedServers.ServerOf(role.Name);
            role.IpAddress = server.HostName;
            role.UserName = server.UserName;
            role.Password = server.Password;
            role.ResourceId = role.Id;
            return new ProcessResult<ServerRoleDto>(role);
        }

        public ProcessResult<List<ExchangePolicyResultDto>> GetExchangePolicyByOrganization(int organizationId)
        {
            // Needs an organization set up for Exchange; its ActiveSync mailbox policies are
            // listed, each named by its Identity converted to text.
            var organization = Organizations.FindWithExchange(organizationId, null);
            return new ProcessResult<List<ExchangePolicyResultDto>>(ManagedServers.Run(ManagedServers.Exchange, "Get-ActiveSyncMailboxPolicy", new { Organization = organization.SystemName })
                .Select(p => new ExchangePolicyResultDto { PolicyType = "ActiveSync", Name = System.Convert.ToString(p["Identity"]) }).ToList());
        }
    }
}

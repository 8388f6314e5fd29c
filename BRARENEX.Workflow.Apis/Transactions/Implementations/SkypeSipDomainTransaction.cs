using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Licensing;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The organizations' Skype for Business SIP domains.
    /// </summary>
    public class SkypeSipDomainTransaction : ISkypeSipDomainTransaction
    {
        /// <summary>
        /// Takes a SIP domain that exists on the Skype server into the named organization of the
        /// customer, which is made when there is none.
        /// </summary>
        public OrganizationDto ImportSkypeSipDomain(ImportSkypeOrganizationDto input)
        {
            ManagedServers.Run(ManagedServers.Skype, "Get-CsSipDomain", new { Identity = input.SipDomain });
            if (IsTaken(input.SipDomain))
            {
                throw new SystemLevelException("The SIP domain is in the panel already.", ErrorCodes.AlreadyExist);
            }
            var organization = Organizations.Claim(input.OrganizationName, null, input.CustomerId, null, false);
            if (organization.IsSkype)
            {
                throw new SystemLevelException("The organization has a SIP domain already.", ErrorCodes.AlreadyExist);
            }
            organization.IsSkype = true;
            organization.SipDomain = input.SipDomain;
            DataStore.Update(organization);
            return organization;
        }

        /// <summary>
        /// The room of a registrar pool given to a panel user (by the id of that grant): the room of its
        /// Skype server once that server holds Skype users; a server without any yet is counted among the
        /// servers of the bulk addition, not twice.
        /// </summary>
        public int CheckBulkSkypeUsersServerLimitation(int poolId)
        {
            var pool = DataStore.Find<SkypeUserAssignmentDto>(a => a.Id == poolId && a.Kind == "Registrar");
            var role = pool == null ? null : DataStore.Find<ServerRoleDto>(pool.ServerRoleId);
            var serverId = role == null ? 0 : role.ServerId ?? 0;
            return DataStore.Where<SkypeUserDto>(u => u.ServerId == serverId).Any() ? ServerRoom(serverId) : 0;
        }

        /// <summary>
        /// The users the server is licensed for (its Skype role's licences), less the Skype users it holds.
        /// </summary>
        internal static int ServerRoom(int serverId)
        {
            var role = DataStore.Find<ServerRoleDto>(r => r.Name == ManagedServers.Skype);
            return DataStore.Where<RoleLicenseDto>(l => role != null && l.ServerId == serverId && l.ServerRoleId == role.ServerRoleId).Sum(l => l.RoleCount)
                   - DataStore.Where<SkypeUserDto>(u => u.ServerId == serverId).Count;
        }

        /// <summary>
        /// The owner's Skype resource (its UserAllowedCount) bounds the SIP domains of all its
        /// organizations; an owner without one has no bound.
        /// </summary>
        public SkypeSipDomainDto AddSkypeSipDomain(SkypeSipDomainDto input)
        {
            var organization = Organizations.Find(input.OrganizationId, null);
            ExceptionFactory.ThrowIfTrue(!organization.IsSkype, "The organization has no Skype SIP domain yet.");
            if (IsTaken(input.SIPDomainName))
            {
                throw new SystemLevelException("The SIP domain is taken.", ErrorCodes.AlreadyExist);
            }
            var role = DataStore.Find<ServerRoleDto>(r => r.Name == ManagedServers.Skype);
            var resource = DataStore.Find<ServerResourceDto>(r => role != null && r.OwnerId == organization.OwnerId && r.ServerRoleId == role.ServerRoleId);
            var used = DataStore.Where<OrganizationDto>(o => o.OwnerId == organization.OwnerId && o.IsSkype).Sum(o => DomainsOf(o).Count);
            ExceptionFactory.ThrowIfTrue(resource != null && used >= resource.UserAllowedCount,
                "The owner has all the " + (resource == null ? 0 : resource.UserAllowedCount) + " SIP domains it is allowed.");
            ManagedServers.Run(ManagedServers.Skype, "New-CsSipDomain", new { Identity = input.SIPDomainName, Organization = organization.SystemName });
            input.Id = 0;
            return DataStore.Insert(input);
        }

        public PagedResultDto<SkypeSipDomainDto> ListSipDomains(SkypeSipDomainSearchDto searchDetails)
        {
            return QueryExtensions.Paged(DataStore.Where<SkypeSipDomainDto>(d => (searchDetails.OrganizationId == 0 || d.OrganizationId == searchDetails.OrganizationId)
                                                                                  && d.SIPDomainName.Matches(searchDetails.SearchTerm)), searchDetails);
        }

        public SkypeSipDomainDto GetSipDomainDetails(int sipDomainId)
        {
            var domain = DataStore.Find<SkypeSipDomainDto>(sipDomainId);
            ExceptionFactory.ThrowIfNull(domain, "SIP domain not found.");
            return domain;
        }

        public void DeleteSipDomain(int sipDomainId)
        {
            var domain = GetSipDomainDetails(sipDomainId);
            ManagedServers.Run(ManagedServers.Skype, "Remove-CsSipDomain", new { Identity = domain.SIPDomainName });
            DataStore.Delete<SkypeSipDomainDto>(sipDomainId);
        }

        /// <summary>
        /// Whether an organization holds the SIP domain, as its first or a further one.
        /// </summary>
        internal static bool IsTaken(string sipDomain)
        {
            return DataStore.Find<OrganizationDto>(o => Same(o.SipDomain, sipDomain)) != null
                   || DataStore.Find<SkypeSipDomainDto>(d => Same(d.SIPDomainName, sipDomain)) != null;
        }

        internal static List<string> DomainsOf(OrganizationDto organization)
        {
            return new[] { organization.SipDomain }.Where(d => organization.IsSkype)
                .Concat(DataStore.Where<SkypeSipDomainDto>(d => d.OrganizationId == organization.Id).Select(d => d.SIPDomainName)).ToList();
        }

        /// <summary>
        /// A SIP address (name@domain) of the organization must be on one of its SIP domains.
        /// </summary>
        internal static void CheckAddress(OrganizationDto organization, string sipAddress)
        {
            var domain = sipAddress.Substring(sipAddress.IndexOf('@') + 1);
            ExceptionFactory.ThrowIfTrue(!DomainsOf(organization).Any(d => Same(d, domain)), "The address is not on a SIP domain of the organization.");
        }

        internal static bool Same(string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}

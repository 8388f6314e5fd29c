/*
 * Looks up organizations in DataStore and limits them to what a caller may reach. A null
 * conditionalApiUserId reaches every organization; otherwise the organization's CustomerId must
 * equal that user's CustomerId. Find is the gate that FindWithDirectory and FindWithExchange build
 * on, each adding one flag check with the same NotFound error. Claim returns the customer's
 * existing organization of a name, or creates one, running New-ADOrganizationalUnit before storing
 * it when it lives in the directory. AssignedRoles turns the organization's service flags into
 * server role records with usage counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.ServerRoles;
using BRARENEX.Workflow.Apis.Models.User;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Finding organizations within the caller's reach, claiming new ones and what they use.
    /// </summary>
    internal static class Organizations
    {
        /// <summary>
        /// An administrator (no conditional API user) reaches every organization; a user only
        /// those of its own customer.
        /// </summary>
        public static bool InScope(OrganizationDto organization, int? conditionalApiUserId)
        {
            // A non-null id loads that user from DataStore on every call, and ReachedBy calls this
            // once per organization.
            return conditionalApiUserId == null
                   || organization.CustomerId == DataStore.Find<UserDto>(conditionalApiUserId.Value).CustomerId;
        }

        /// <summary>
        /// The ids of the organizations the user reaches.
        /// </summary>
        public static List<int> ReachedBy(int userId)
        {
            var user = DataStore.Find<UserDto>(userId);
            // An admin passes null, so every organization is returned; anyone else passes their
            // own id and gets only organizations whose CustomerId equals their own CustomerId.
            return DataStore.Where<OrganizationDto>(o => InScope(o, user.IsAdmin ? (int?)null : user.Id)).Select(o => o.Id).ToList();
        }

        public static OrganizationDto Find(int organizationId, int? conditionalApiUserId)
        {
            var organization = DataStore.Find<OrganizationDto>(organizationId);
            // An out-of-scope organization throws the same NotFound as a missing one, so callers
            // cannot tell another customer's organization exists.
            if (organization == null || !InScope(organization, conditionalApiUserId))
            {
                throw new SystemLevelException("Organization not found.", ErrorCodes.NotFound);
            }
            return organization;
        }

        /// <summary>
        /// No scope check is made here, and the name matches ignoring case.
        /// </summary>
        public static OrganizationDto FindByName(string systemName)
        {
            var organization = DataStore.Find<OrganizationDto>(o => string.Equals(o.SystemName, systemName, StringComparison.OrdinalIgnoreCase));
            if (organization == null)
            {
                throw new SystemLevelException("Organization not found.", ErrorCodes.NotFound);
            }
            return organization;
        }

        public static OrganizationDto FindWithDirectory(int organizationId, int? conditionalApiUserId)
        {
            var organization = Find(organizationId, conditionalApiUserId);
            // Find runs first, so an out-of-scope organization fails as not found before the
            // directory flag is checked; FindWithExchange works the same way.
            if (!organization.IsActiveDirectory)
            {
                throw new SystemLevelException("The organization has no directory.", ErrorCodes.NotFound);
            }
            return organization;
        }

        public static OrganizationDto FindWithExchange(int organizationId, int? conditionalApiUserId)
        {
            var organization = Find(organizationId, conditionalApiUserId);
            if (!organization.IsExchange)
            {
                throw new SystemLevelException("The organization has no Exchange organization.", ErrorCodes.NotFound);
            }
            return organization;
        }

        /// <summary>
        /// The customer's organization of that name, made when there is none: with its directory
        /// OU when inDirectory. Another customer's organization of that name is a conflict.
        /// </summary>
        public static OrganizationDto Claim(string systemName, string organizationName, int customerId,
            int? conditionalApiUserId, bool inDirectory)
        {
            // The name match ignores case, so "Sales" and "SALES" are one organization. When the
            // same customer already holds it, that record comes back unchanged, and
            // organizationName and inDirectory are ignored.
            var organization = DataStore.Find<OrganizationDto>(o => string.Equals(o.SystemName, systemName, StringComparison.OrdinalIgnoreCase));
            if (organization != null)
            {
                if (organization.CustomerId != customerId)
                {
                    throw new SystemLevelException("The organization name is taken.", ErrorCodes.AlreadyExist);
                }
                return organization;
            }
            organization = new OrganizationDto
            {
                SystemName = systemName,
                OrganizationName = string.IsNullOrEmpty(organizationName) ? systemName : organizationName,
                CustomerId = customerId,
                ConditionalApiUserId = conditionalApiUserId,
                IsActiveDirectory = inDirectory,
                IsImported = !inDirectory,
                CreatedDate = DateTime.UtcNow
            };
            // The OU is created before the insert, so the organization is stored only after the
            // server call returns.
            if (inDirectory)
            {
                ManagedServers.Run(ManagedServers.ActiveDirectory, "New-ADOrganizationalUnit", new
                {
                    Identity = DirectoryObjects.RootPath(organization),
                    Name = systemName,
                    DisplayName = organization.OrganizationName,
                    Organization = systemName
                });
            }
            return DataStore.Insert(organization);
        }

        /// <summary>
        /// The server roles of the organization's services, each with what the organization uses of it.
        /// </summary>
        public static List<ServerRoleDto> AssignedRoles(OrganizationDto organization)
        {
            var objects = DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organization.Id);
            // Each tuple holds the role name, whether this organization uses the service, and a
            // predicate used to count every organization that uses it.
            var services = new[]
            {
                Tuple.Create(ManagedServers.ActiveDirectory, organization.IsActiveDirectory, (Func<OrganizationDto, bool>)(o => o.IsActiveDirectory)),
                Tuple.Create(ManagedServers.Exchange, organization.IsExchange, (Func<OrganizationDto, bool>)(o => o.IsExchange)),
                Tuple.Create(ManagedServers.SharePoint, organization.IsSharePoint, (Func<OrganizationDto, bool>)(o => o.IsSharePoint)),
                Tuple.Create(ManagedServers.Skype, organization.IsSkype, (Func<OrganizationDto, bool>)(o => o.IsSkype))
            };
            var roles = new List<ServerRoleDto>();
            foreach (var service in services.Where(s => s.Item2))
            {
                // A service with no role record is skipped, so the list can be shorter than the
                // set of services in use.
                var role = DataStore.Find<ServerRoleDto>(r => r.Name == service.Item1);
                if (role == null)
                {
                    continue;
                }
                var isDirectory = service.Item1 == ManagedServers.ActiveDirectory;
                role.IsAssigned = true;
                // For the directory, ResourceCount is all of the organization's directory objects
                // and the in-use count is its enabled users only. For example, 10 objects with 4
                // enabled users give 10 and 4. Other services always count 1 and 1.
                role.ResourceCount = isDirectory ? objects.Count : 1;
                role.ResourceInUseCount = isDirectory ? objects.Count(o => o.ObjectType == ActiveDirectoryObjectDto.User && o.IsEnabled) : 1;
                // This counts across all organizations, not only those in the caller's reach.
                role.AssignedOrganizationsCount = DataStore.Where(service.Item3).Count;
                roles.Add(role);
            }
            return roles;
        }
    }
}

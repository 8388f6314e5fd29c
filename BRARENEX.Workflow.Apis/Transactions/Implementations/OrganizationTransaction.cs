/*
 * Manages organizations and their services on the managed Active Directory, Exchange, SharePoint
 * and Skype servers, keeping each row's service flags in step with the commands sent through
 * ManagedServers.Run. Adding a service goes through Organizations.Claim, refuses an organization
 * whose flag is already set, runs the server command and only then updates the row. Deleting a
 * service runs the removal command and clears the flag with its field. UPN suffixes are stored per
 * organization, and the whole list is pushed to the organization's OU after every change.
 * Directory object methods first check the organization through Organizations.FindWithDirectory
 * and then work through DirectoryObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Resource;
using BRARENEX.Workflow.Apis.Models.ServerResources;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Organizations and their services on the managed servers, their UPN suffixes, profile
    /// defaults and directory objects.
    /// </summary>
    public partial class OrganizationTransaction : IOrganizationTransaction
    {
        #region Organizations and services

        public OrganizationDto GetOrganization(int organizationId)
        {
            return DataStore.Find<OrganizationDto>(organizationId);
        }

        public ExchangeLicense GetOrganizationExchangeLicense(int organizationId)
        {
            return Office365ResourceMailboxTransaction.GetOrganizationExchangeLicense(organizationId);
        }

        public PagedResultDto<OrganizationDto> GetAllOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView)
        {
            Func<OrganizationDto, bool> ofType;
            // A null type is treated as the empty string, which lists every organization. Any name
            // other than the four service names throws InvalidData before the store is read.
            switch (type ?? "")
            {
                case "":
                    ofType = o => true;
                    break;
                case "ActiveDirectory":
                    ofType = o => o.IsActiveDirectory;
                    break;
                case "Exchange":
                    ofType = o => o.IsExchange;
                    break;
                case "SharePoint":
                    ofType = o => o.IsSharePoint;
                    break;
                case "Skype":
                    ofType = o => o.IsSkype;
                    break;
                default:
                    throw new SystemLevelException("Unknown organization type: " + type, ErrorCodes.InvalidData);
            }
            // Because && binds tighter than ||, this reads (no conditional user and not the
            // organization view) or the customer matches. The first case lets every customer's
            // organizations through, and any other caller sees only customerId's. SystemName or
            // OrganizationName must also match searchTerm.
            var found = DataStore.Where<OrganizationDto>(o => (conditionalApiUserId == null && !isOrganizationView || o.CustomerId == customerId)
                                                             && ofType(o)
                                                             && (o.SystemName.Matches(searchTerm) || o.OrganizationName.Matches(searchTerm)));
            // Sorting and paging are applied to the filtered list by QueryExtensions.Paged.
            return QueryExtensions.Paged(found, pageNo, pageSize, sortColumn, sortOrder);
        }

        public PagedResultDto<OrganizationDto> GetAllExchangeOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView)
        {
            // The type argument is ignored. Each of these four wrappers fixes its own service
            // name, so only organizations with that flag are listed.
            return GetAllOrganizations(customerId, conditionalApiUserId, searchTerm, "Exchange", pageNo, pageSize, sortColumn, sortOrder, isOrganizationView);
        }

        public PagedResultDto<OrganizationDto> GetAllSharePointOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView)
        {
            return GetAllOrganizations(customerId, conditionalApiUserId, searchTerm, "SharePoint", pageNo, pageSize, sortColumn, sortOrder, isOrganizationView);
        }

        public PagedResultDto<OrganizationDto> GetAllSkypeOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView)
        {
            return GetAllOrganizations(customerId, conditionalApiUserId, searchTerm, "Skype", pageNo, pageSize, sortColumn, sortOrder, isOrganizationView);
        }

        public PagedResultDto<OrganizationDto> GetAllActiveDirectoryOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView)
        {
            return GetAllOrganizations(customerId, conditionalApiUserId, searchTerm, "ActiveDirectory", pageNo, pageSize, sortColumn, sortOrder, isOrganizationView);
        }

        public OrganizationStatsDto GetOrganizationStats(int organizationId, int? conditionalApiUserId, int customerId)
        {
            // The directory objects are read once and counted by ObjectType in memory, instead of
            // with one query per type.
            var organization = Organizations.Find(organizationId, conditionalApiUserId);
            var objects = DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId);
            return new OrganizationStatsDto
            {
                Organization = organization,
                UsersCount = objects.Count(o => o.ObjectType == ActiveDirectoryObjectDto.User),
                GroupsCount = objects.Count(o => o.ObjectType == ActiveDirectoryObjectDto.Group),
                ContactsCount = objects.Count(o => o.ObjectType == ActiveDirectoryObjectDto.Contact),
                OrganizationalUnitsCount = objects.Count(o => o.ObjectType == ActiveDirectoryObjectDto.OrganizationalUnit),
                SuffixesCount = DataStore.Where<OrganizationSuffixDto>(s => s.OrganizationId == organizationId).Count,
                ResourceDetails = new ResourceDetailsDto
                {
                    ServerResourcesDetails = new ServerResourcesDetailsDto { ServerResourceRoles = Organizations.AssignedRoles(organization) }
                }
            };
        }

        /// <summary>
        /// Takes in an organization whose OU exists in the directory, with its Exchange
        /// organization where the Exchange server has one of that name.
        /// </summary>
        public OrganizationDto ImportOrganization(ImportOrganizationDto input)
        {
            // Import reads the OU and inserts and syncs the organization first, so a missing or
            // duplicate organization fails before Exchange is consulted.
            var organization = Import(input.SystemName, input.CustomerId);
            // Exchange is marked only when the Exchange server already reports an organization of
            // that name. No New-Organization is sent here, because it already exists there.
            if (ManagedServers.Run(ManagedServers.Exchange, "Get-Organization", new { Name = organization.SystemName }).Any())
            {
                organization.IsExchange = true;
                organization.SystemDomain = SystemDomain(organization);
                DataStore.Update(organization);
            }
            return organization;
        }

        public OrganizationDto AddExchangeOrganization(OrganizationDto input)
        {
            // An organization that already has Exchange is refused before any server command runs.
            var organization = Organizations.Claim(input.SystemName, input.OrganizationName, input.CustomerId, input.ConditionalApiUserId, true);
            if (organization.IsExchange)
            {
                throw new SystemLevelException("The organization has Exchange already.", ErrorCodes.AlreadyExist);
            }
            organization.IsExchange = true;
            // SystemDomain must be set before SendToExchange, because it is passed as DomainName.
            organization.SystemDomain = SystemDomain(organization);
            SendToExchange(organization);
            // The row is updated only after New-Organization returns, so the flag is set only once
            // the server command has returned.
            DataStore.Update(organization);
            return organization;
        }

        public ResponseDto DeleteExchangeOrganization(int organizationId, int? conditionalApiUserId)
        {
            var organization = Organizations.FindWithExchange(organizationId, conditionalApiUserId);
            // The Exchange organization is removed by SystemName, the same identity SendToExchange
            // created it with.
            ManagedServers.Run(ManagedServers.Exchange, "Remove-Organization", new { Identity = organization.SystemName });
            organization.IsExchange = false;
            organization.SystemDomain = null;
            DataStore.Update(organization);
            return Deleted(organizationId, "Exchange organization deleted.");
        }

        public bool AssociateExgMailbox(ExgMailboxDto mailbox, int? conditionalApiUserId, int organizationId)
        {
            var organization = DataStore.Find<OrganizationDto>(organizationId);
            // A missing organization, one without Exchange and one outside the caller's scope all
            // give false instead of throwing.
            if (organization == null || !organization.IsExchange || !Organizations.InScope(organization, conditionalApiUserId))
            {
                return false;
            }
            mailbox.OrganizationId = organization.Id;
            return DataStore.Update(mailbox);
        }

        /// <summary>
        /// Hands the caller's Exchange organizations over to the Exchange server that holds the
        /// Exchange role now, as they stand in the panel.
        /// </summary>
        public List<OrganizationDto> TransferExgOrganization(int? conditionalApiUserId, string deviceType, int customerId)
        {
            // Only the customer's Exchange organizations in the caller's scope are chosen. Each is
            // sent again with New-Organization from its stored values, and no rows change.
            var transferred = DataStore.Where<OrganizationDto>(o => o.IsExchange && o.CustomerId == customerId && Organizations.InScope(o, conditionalApiUserId));
            foreach (var organization in transferred)
            {
                SendToExchange(organization);
            }
            return transferred;
        }

        public OrganizationDto AddSharePointOrganization(SharePointOrganizationDto input)
        {
            var organization = Organizations.Claim(input.SystemName, input.OrganizationName, input.CustomerId, input.ConditionalApiUserId, true);
            if (organization.IsSharePoint)
            {
                throw new SystemLevelException("The organization has SharePoint already.", ErrorCodes.AlreadyExist);
            }
            organization.IsSharePoint = true;
            organization.SharePointUrl = "https://" + ManagedServers.ServerOf(ManagedServers.SharePoint).HostName + "/sites/" + organization.SystemName;
            ManagedServers.Run(ManagedServers.SharePoint, "New-SPSite", new
            {
                Identity = organization.SharePointUrl,
                Name = organization.OrganizationName,
                Organization = organization.SystemName
            });
            // The site row records the server that holds the SharePoint role, together with the
            // URL the site was created at.
            DataStore.Insert(new SharePointSite
            {
                OrganizationId = organization.Id,
                ServerId = ManagedServers.ServerOf(ManagedServers.SharePoint).Id,
                Name = organization.OrganizationName,
                Url = organization.SharePointUrl,
                CreatedBy = input.ConditionalApiUserId
            });
            DataStore.Update(organization);
            return organization;
        }

        public ResponseDto DeleteSharePointOrganization(int organizationId, int? conditionalApiUserId)
        {
            var organization = Organizations.Find(organizationId, conditionalApiUserId);
            if (!organization.IsSharePoint)
            {
                throw new SystemLevelException("The organization has no SharePoint sites.", ErrorCodes.NotFound);
            }
            // Only sites with ParentSiteId 0 and no DeletedBy are removed through
            // SharePointSiteTransaction.Remove. Afterwards every site row of the organization is
            // deleted from the store, including child and already deleted ones.
            foreach (var site in DataStore.Where<SharePointSite>(s => s.OrganizationId == organizationId && s.ParentSiteId == 0 && s.DeletedBy == null))
            {
                SharePointSiteTransaction.Remove(site);
            }
            DataStore.Delete<SharePointSite>(s => s.OrganizationId == organizationId);
            organization.IsSharePoint = false;
            organization.SharePointUrl = null;
            DataStore.Update(organization);
            return Deleted(organizationId, "SharePoint organization deleted.");
        }

        public OrganizationDto AddSkypeOrganization(SkypeOrganizationDto input)
        {
            // The SIP domain is checked before Claim is called, so a taken domain stops the call
            // before anything else.
            if (SkypeSipDomainTransaction.IsTaken(input.SipDomain))
            {
                throw new SystemLevelException("The SIP domain is taken.", ErrorCodes.AlreadyExist);
            }
            var organization = Organizations.Claim(input.SystemName, input.OrganizationName, input.CustomerId, input.ConditionalApiUserId, true);
            if (organization.IsSkype)
            {
                throw new SystemLevelException("The organization has a SIP domain already.", ErrorCodes.AlreadyExist);
            }
            // The organization's row is updated only after New-CsSipDomain returns.
            ManagedServers.Run(ManagedServers.Skype, "New-CsSipDomain", new { Identity = input.SipDomain, Organization = organization.SystemName });
            organization.IsSkype = true;
            organization.SipDomain = input.SipDomain;
            DataStore.Update(organization);
            return organization;
        }

        public ResponseDto DeleteSkypeOrganization(int organizationId, int? conditionalApiUserId)
        {
            var organization = Organizations.Find(organizationId, conditionalApiUserId);
            if (!organization.IsSkype)
            {
                throw new SystemLevelException("The organization has no SIP domain.", ErrorCodes.NotFound);
            }
            // The SIP domain is removed on the server before the flag and the stored domain are
            // cleared.
            ManagedServers.Run(ManagedServers.Skype, "Remove-CsSipDomain", new { Identity = organization.SipDomain });
            organization.IsSkype = false;
            organization.SipDomain = null;
            DataStore.Update(organization);
            return Deleted(organizationId, "Skype organization deleted.");
        }

        public ProfileDefaultDto AddUpdateOrgGenProfileDefaults(ProfileDefaultDto input)
        {
            // Each customer has at most one profile default. A found row lends its Id to the
            // input, which then replaces the whole stored row.
            var stored = DataStore.Find<ProfileDefaultDto>(d => d.CustomerId == input.CustomerId);
            if (stored == null)
            {
                return DataStore.Insert(input);
            }
            input.Id = stored.Id;
            DataStore.Update(input);
            return input;
        }

        public OrganizationDto AddActiveDirectoryOrganization(ActiveDirectoryOrganizationDto input)
        {
            // The name check ignores case, so "Acme" and "acme" clash.
            if (DataStore.Find<OrganizationDto>(o => string.Equals(o.SystemName, input.SystemName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The organization exists already.", ErrorCodes.AlreadyExist);
            }
            return Organizations.Claim(input.SystemName, input.OrganizationName, input.CustomerId, input.ConditionalApiUserId, true);
        }

        public ActiveDirectoryObjectDto AddActiveDirectorySubOrganization(ActiveDirectorySubOrganizationDto input, int userId)
        {
            // The result is discarded; the call is made only to check the organization's
            // directory.
            Organizations.FindWithDirectory(input.OrganizationId, input.ConditionalApiUserId);
            // The new unit is created through DirectoryObjects.Add as an OrganizationalUnit of the
            // customer user type, under the ParentOuId given.
            return DirectoryObjects.Add(new ActiveDirectoryObjectDto
            {
                OrganizationId = input.OrganizationId,
                ParentOuId = input.ParentOuId,
                SystemName = input.SystemName,
                Description = input.Description,
                UserType = BRARENEX.Common.Models.API.ApiUserType.Customer.ToString()
            }, ActiveDirectoryObjectDto.OrganizationalUnit);
        }

        /// <summary>
        /// Deletes the organization with its OU and everything in it; an organization that still
        /// has Exchange, SharePoint or Skype is kept.
        /// </summary>
        public ResponseDto DeleteActiveDirectoryOrganization(int organizationId, int? conditionalApiUserId)
        {
            var organization = Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // An organization with any remaining service is refused before anything is deleted.
            if (organization.IsExchange || organization.IsSharePoint || organization.IsSkype)
            {
                throw new SystemLevelException("Delete the organization's Exchange, SharePoint and Skype first.", ErrorCodes.PreconditionFailed);
            }
            // The objects inside the OU are deleted before the OU itself. The suffixes and then
            // the organization row follow.
            DirectoryObjects.Delete(DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId));
            ManagedServers.Run(ManagedServers.ActiveDirectory, "Remove-ADOrganizationalUnit", new { Identity = DirectoryObjects.RootPath(organization) });
            DataStore.Delete<OrganizationSuffixDto>(s => s.OrganizationId == organizationId);
            DataStore.Delete<OrganizationDto>(organizationId);
            return Deleted(organizationId, "Organization deleted.");
        }

        public SyncResultDto TriggerOrganizationSync(int organizationId, int? conditionalApiUserId, int customerId)
        {
            var organization = Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // LastSyncDate is set only after Sync returns, and then stored.
            var result = DirectoryObjects.Sync(organization);
            organization.LastSyncDate = DateTime.UtcNow;
            DataStore.Update(organization);
            return result;
        }

        public OrganizationDto ImportActiveDirectoryOrganization(ImportADOrganizationDto input)
        {
            // Unlike ImportOrganization, this import never checks the Exchange server.
            return Import(input.SystemName, input.CustomerId);
        }

        #endregion

        #region UPN suffixes

        public PagedResultDto<OrganizationSuffixDto> GetOrganizationSuffixes(int? conditionalApiUserId, int organizationId, string searchTerm, int pageNumber, int pageSize, string sortField, string sortOrder)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // Only suffixes of this organization whose text matches searchTerm are paged.
            var found = DataStore.Where<OrganizationSuffixDto>(s => s.OrganizationId == organizationId && s.Suffix.Matches(searchTerm));
            return QueryExtensions.Paged(found, pageNumber, pageSize, sortField, sortOrder);
        }

        public OrganizationSuffixDto AddSuffix(int? conditionalApiUserId, int organizationId, OrganizationSuffixSearchDto input)
        {
            var organization = Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // A null or empty suffix is rejected before the duplicate check.
            if (string.IsNullOrEmpty(input.Suffix))
            {
                throw new SystemLevelException("The suffix is required.", ErrorCodes.InvalidData);
            }
            // The duplicate check ignores case, and the stored suffix is lowercased; for example
            // "Contoso.COM" is stored as "contoso.com".
            if (DataStore.Find<OrganizationSuffixDto>(s => s.OrganizationId == organizationId && string.Equals(s.Suffix, input.Suffix, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The organization has that suffix already.", ErrorCodes.AlreadyExist);
            }
            var suffix = DataStore.Insert(new OrganizationSuffixDto { OrganizationId = organizationId, Suffix = input.Suffix.ToLowerInvariant() });
            // The push runs after the insert, so the list sent already holds the new suffix.
            PushSuffixes(organization);
            return suffix;
        }

        /// <summary>
        /// A suffix that users still sign in with is kept.
        /// </summary>
        public ResponseDto DeleteSuffix(int? conditionalApiUserId, int organizationId, int suffixId)
        {
            var organization = Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            var suffix = DataStore.Find<OrganizationSuffixDto>(s => s.Id == suffixId && s.OrganizationId == organizationId);
            if (suffix == null)
            {
                throw new SystemLevelException("Suffix not found.", ErrorCodes.NotFound);
            }
            if (DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId
                                                               && o.UserPrincipalName != null
                                                               && o.UserPrincipalName.EndsWith("@" + suffix.Suffix, StringComparison.OrdinalIgnoreCase)).Any())
            {
                throw new SystemLevelException("Users sign in with that suffix.", ErrorCodes.PreconditionFailed);
            }
            DataStore.Delete<OrganizationSuffixDto>(suffixId);
            // The push runs after the delete, so the list sent no longer holds the suffix.
            PushSuffixes(organization);
            return Deleted(suffixId, "Suffix deleted.");
        }

        #endregion

        #region Directory objects

        public PagedResultDto<ActiveDirectoryObjectDto> GetExistingOrganizationUsers(int organizationId, int customerId, string primarySmtpAddress, string searchTerm, int pageNo, int pageSize, string sortColumn, string sortOrder, int? conditionalApiUserId)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // Users matching searchTerm are further filtered by Email against primarySmtpAddress
            // before paging.
            var found = DirectoryObjects.Search(organizationId, ActiveDirectoryObjectDto.User, searchTerm)
                .Where(u => u.Email.Matches(primarySmtpAddress)).ToList();
            return QueryExtensions.Paged(found, pageNo, pageSize, sortColumn, sortOrder);
        }

        public PagedResultDto<ActiveDirectoryObjectDto> GetOrganizationADGroups(int organizationId, int customerId, string searchTerm, int pageNo, int pageSize, string sortColumn, string sortOrder, int? conditionalApiUserId)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            var found = DirectoryObjects.Search(organizationId, ActiveDirectoryObjectDto.Group, searchTerm);
            return QueryExtensions.Paged(found, pageNo, pageSize, sortColumn, sortOrder);
        }

        public ResponseDto DeleteMultipleObjects(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // A null type lets FindAll return objects of any type.
            DirectoryObjects.Delete(DirectoryObjects.FindAll(objectIds, organizationId, null));
            // The message counts the distinct ids passed in.
            return new ResponseDto { IsSuccess = true, Message = objectIds.Distinct().Count() + " objects deleted." };
        }

        public List<ActiveDirectoryObjectDto> ToggleAdUserState(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            var users = DirectoryObjects.FindAll(objectIds, organizationId, ActiveDirectoryObjectDto.User);
            foreach (var user in users)
            {
                // Each user's flag is flipped on its own, so a selection of enabled and disabled
                // users swaps every one of them.
                user.IsEnabled = !user.IsEnabled;
                DirectoryObjects.Update(user);
            }
            return users;
        }

        public ResponseDto ChangeAdUserPassword(int? conditionalApiUserId, string dataSource, AdUserPasswordDto input, int organizationId, int customerId)
        {
            DirectoryObjects.SetPassword(FindObject(conditionalApiUserId, input.ObjectId, organizationId, ActiveDirectoryObjectDto.User), input.Password);
            return new ResponseDto { IsSuccess = true, Id = input.ObjectId, Message = "Password changed." };
        }

        public UserGeneralProfileDto GetObjectGeneralProperties(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType)
        {
            return DirectoryObjects.ToProfile(FindObject(conditionalApiUserId, objectId, organizationId, objectType));
        }

        public UserGeneralProfileDto UpdateObjectGeneralProperties(int? conditionalApiUserId, string dataSource, UserGeneralProfileDto userProfileDto, int organizationId, int customerId)
        {
            // A null type lets the profile apply to any kind of object.
            var item = FindObject(conditionalApiUserId, userProfileDto.ObjectId, organizationId, null);
            DirectoryObjects.ApplyProfile(item, userProfileDto);
            DirectoryObjects.Update(item);
            return DirectoryObjects.ToProfile(item);
        }

        public ADUserAccountSettingDto GetObjectAccountSettings(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType)
        {
            // With no type given, the object is looked up as a User.
            var user = FindObject(conditionalApiUserId, objectId, organizationId, objectType ?? ActiveDirectoryObjectDto.User);
            return new ADUserAccountSettingDto
            {
                ObjectId = user.Id,
                UserPrincipalName = user.UserPrincipalName,
                IsEnabled = user.IsEnabled,
                PasswordNeverExpires = user.PasswordNeverExpires,
                MustChangePassword = user.MustChangePassword
            };
        }

        public ADUserAccountSettingDto SetObjectAccountSettings(int? conditionalApiUserId, string dataSource, ADUserAccountSettingDto input, int organizationId, int customerId)
        {
            var user = FindObject(conditionalApiUserId, input.ObjectId, organizationId, ActiveDirectoryObjectDto.User);
            // The new UPN is checked against the organization, without a scope user, before any
            // field of the user changes. The input is returned as sent.
            DirectoryObjects.CheckUserPrincipalName(input.UserPrincipalName, Organizations.Find(organizationId, null));
            user.UserPrincipalName = input.UserPrincipalName;
            user.IsEnabled = input.IsEnabled;
            user.PasswordNeverExpires = input.PasswordNeverExpires;
            user.MustChangePassword = input.MustChangePassword;
            DirectoryObjects.Update(user);
            return input;
        }

        public AdObjectDto GetObjectDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType)
        {
            var item = FindObject(conditionalApiUserId, objectId, organizationId, objectType);
            return new AdObjectDto { ObjectId = item.Id, ObjectType = item.ObjectType, Name = item.DisplayName, Description = item.Description };
        }

        public AdObjectDto SetObjectDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, string name, string description, string objectType, int customerId)
        {
            var item = FindObject(conditionalApiUserId, objectId, organizationId, objectType);
            // An empty or null name keeps the current display name, while the description is
            // always replaced, even by null.
            item.DisplayName = string.IsNullOrEmpty(name) ? item.DisplayName : name;
            item.Description = description;
            DirectoryObjects.Update(item);
            return new AdObjectDto { ObjectId = item.Id, ObjectType = item.ObjectType, Name = item.DisplayName, Description = item.Description };
        }

        public List<ActiveDirectoryObjectDto> GetGroupMembers(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId)
        {
            var group = FindObject(conditionalApiUserId, objectId, organizationId, ActiveDirectoryObjectDto.Group);
            return DirectoryObjects.FindAll(group.MemberIds, organizationId, null);
        }

        /// <summary>
        /// The ids become the group's whole membership; units cannot be members, nor the group itself.
        /// </summary>
        public List<ActiveDirectoryObjectDto> UpdateGroupMembers(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId, int groupId)
        {
            var group = FindObject(conditionalApiUserId, groupId, organizationId, ActiveDirectoryObjectDto.Group);
            var members = DirectoryObjects.FindAll(objectIds, organizationId, null);
            // Organizational units and the group itself cannot be members. For example, passing
            // groupId 5 within objectIds for group 5 is refused.
            if (members.Any(m => m.ObjectType == ActiveDirectoryObjectDto.OrganizationalUnit || m.Id == groupId))
            {
                throw new SystemLevelException("Only users, contacts and other groups can be members.", ErrorCodes.InvalidData);
            }
            // The resolved ids replace the group's membership as a whole.
            group.MemberIds = members.Select(m => m.Id).ToList();
            DirectoryObjects.Update(group);
            return members;
        }

        public ActiveDirectoryObjectDto GetGroupAdmin(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId)
        {
            var group = FindObject(conditionalApiUserId, objectId, organizationId, ActiveDirectoryObjectDto.Group);
            // A group without a manager gives null instead of a lookup.
            return group.ManagedById == null ? null : DirectoryObjects.Find(group.ManagedById.Value, organizationId, null);
        }

        public ActiveDirectoryObjectDto UpdateGroupAdmin(int? conditionalApiUserId, string dataSource, GroupMangaedByDto input, int organizationId, int customerId)
        {
            var group = FindObject(conditionalApiUserId, input.GroupId, organizationId, ActiveDirectoryObjectDto.Group);
            // A given manager must be a User in the organization. A null ManagedById clears the
            // manager and returns null.
            var admin = input.ManagedById == null ? null : DirectoryObjects.Find(input.ManagedById.Value, organizationId, ActiveDirectoryObjectDto.User);
            group.ManagedById = input.ManagedById;
            DirectoryObjects.Update(group);
            return admin;
        }

        public List<ActiveDirectoryObjectDto> GetObjectMemberOfDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId)
        {
            FindObject(conditionalApiUserId, objectId, organizationId, null);
            // Groups of the organization whose MemberIds contain the object are returned.
            return DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId && o.ObjectType == ActiveDirectoryObjectDto.Group
                                                                 && o.MemberIds.Contains(objectId));
        }

        /// <summary>
        /// The ids become every group the object belongs to.
        /// </summary>
        public List<ActiveDirectoryObjectDto> UpdateObjectMemberOfDetails(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId, int objectId)
        {
            var item = FindObject(conditionalApiUserId, objectId, organizationId, null);
            var groups = DirectoryObjects.FindAll(objectIds, organizationId, ActiveDirectoryObjectDto.Group);
            // An organizational unit cannot join groups, and a group cannot join itself.
            if (item.ObjectType == ActiveDirectoryObjectDto.OrganizationalUnit || groups.Any(g => g.Id == objectId))
            {
                throw new SystemLevelException("Only users, contacts and other groups can be members.", ErrorCodes.InvalidData);
            }
            // Every group of the organization is scanned, and only those whose membership must
            // change are updated. For example, with object 9 and objectIds [3], group 3 gains 9, a
            // group 4 that held 9 loses it, and the other groups are left alone.
            foreach (var group in DataStore.Where<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId && o.ObjectType == ActiveDirectoryObjectDto.Group))
            {
                var wanted = objectIds.Contains(group.Id);
                if (wanted != group.MemberIds.Contains(objectId))
                {
                    if (wanted)
                    {
                        group.MemberIds.Add(objectId);
                    }
                    else
                    {
                        group.MemberIds.Remove(objectId);
                    }
                    DirectoryObjects.Update(group);
                }
            }
            return groups;
        }

        public OrganizationDto GetOrganizationByComputerApiUserId(int? apiUserId)
        {
            // A null id or an unknown user gives null. Otherwise the first organization of the
            // user's customer is returned.
            var user = apiUserId == null ? null : DataStore.Find<UserDto>(apiUserId.Value);
            return user == null ? null : DataStore.Find<OrganizationDto>(o => o.CustomerId == user.CustomerId);
        }

        /// <summary>
        /// Moves the objects into the unit destId names, or to the organization's own OU for 0.
        /// </summary>
        public List<ActiveDirectoryObjectDto> MoveObjectToOu(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int destId, int customerId)
        {
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            // A destId of 0 skips the unit check. Any other value must name an OrganizationalUnit
            // in the organization.
            if (destId != 0)
            {
                DirectoryObjects.Find(destId, organizationId, ActiveDirectoryObjectDto.OrganizationalUnit);
            }
            var items = DirectoryObjects.FindAll(objectIds, organizationId, null);
            // Moving a unit into itself is refused before any object is updated.
            if (items.Any(i => i.Id == destId))
            {
                throw new SystemLevelException("A unit cannot hold itself.", ErrorCodes.InvalidData);
            }
            foreach (var item in items)
            {
                // ParentOuId 0 places the object directly under the organization's own OU.
                item.ParentOuId = destId;
                DirectoryObjects.Update(item);
            }
            return items;
        }

        #endregion

        private static ActiveDirectoryObjectDto FindObject(int? conditionalApiUserId, int objectId, int organizationId, string objectType)
        {
            // The organization's directory is checked before the object is looked up within it.
            Organizations.FindWithDirectory(organizationId, conditionalApiUserId);
            return DirectoryObjects.Find(objectId, organizationId, objectType);
        }

        /// <summary>
        /// Takes in the organization whose OU the directory holds, with the OU's objects.
        /// </summary>
        private static OrganizationDto Import(string systemName, int customerId)
        {
            // The OU is looked up as "OU=" plus the name, for example "OU=acme", and Single
            // requires exactly one. This runs before the duplicate check.
            var unit = ManagedServers.Run(ManagedServers.ActiveDirectory, "Get-ADOrganizationalUnit", new { Identity = "OU=" + systemName }).Single();
            // An organization already stored under the name, ignoring case, is refused.
            if (DataStore.Find<OrganizationDto>(o => string.Equals(o.SystemName, systemName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The organization is in the panel already.", ErrorCodes.AlreadyExist);
            }
            object displayName;
            // DisplayName may be absent, in which case the system name is used as the organization
            // name.
            unit.TryGetValue("DisplayName", out displayName);
            var organization = DataStore.Insert(new OrganizationDto
            {
                SystemName = systemName,
                OrganizationName = displayName == null ? systemName : displayName.ToString(),
                CustomerId = customerId,
                IsActiveDirectory = true,
                IsImported = true,
                CreatedDate = DateTime.UtcNow
            });
            // The sync runs after the insert, and LastSyncDate is written with a second update.
            DirectoryObjects.Sync(organization);
            organization.LastSyncDate = DateTime.UtcNow;
            DataStore.Update(organization);
            return organization;
        }

        private static void SendToExchange(OrganizationDto organization)
        {
            // Identity and Name both carry SystemName, which the Remove-Organization and
            // Get-Organization calls use to find it.
            ManagedServers.Run(ManagedServers.Exchange, "New-Organization", new
            {
                Identity = organization.SystemName,
                Name = organization.SystemName,
                DisplayName = organization.OrganizationName,
                DomainName = organization.SystemDomain
            });
        }

        private static string SystemDomain(OrganizationDto organization)
        {
            var hostName = ManagedServers.ServerOf(ManagedServers.Exchange).HostName;
            // The system name is lowercased and takes the Exchange host's domain part. For example
            // SystemName "Acme" with host "mail.example.net" gives "acme.example.net".
            return organization.SystemName.ToLowerInvariant() + hostName.Substring(hostName.IndexOf('.'));
        }

        private static void PushSuffixes(OrganizationDto organization)
        {
            // The complete current suffix list of the organization is sent each time, not only the
            // change.
            ManagedServers.Run(ManagedServers.ActiveDirectory, "Set-ADOrganizationalUnit", new
            {
                Identity = DirectoryObjects.RootPath(organization),
                UpnSuffixes = DataStore.Where<OrganizationSuffixDto>(s => s.OrganizationId == organization.Id).Select(s => s.Suffix).ToList()
            });
        }

        /// <summary>
        /// Builds the success response that the delete methods share.
        /// </summary>
        private static ResponseDto Deleted(int id, string message)
        {
            return new ResponseDto { IsSuccess = true, Id = id, Message = message };
        }
    }
}

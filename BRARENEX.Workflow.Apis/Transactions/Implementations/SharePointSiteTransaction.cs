/*
 * Keeps the panel's records of SharePoint site collections, subsites and site users in step with
 * the SharePoint server and the directory. Most changes run their SharePoint cmdlet through
 * ManagedServers.Run before the panel record is written, so a command that throws leaves those
 * records as they were. Site collections have ParentSiteId 0, and subsites point at their
 * collection. Deleting a site only sets DeletedBy, and the lookups and searches skip such rows.
 * Users are SharePointUserDto records that tie a directory account to a site; the server knows
 * each one by Identity, and CheckRoles checks their roles against the server's role definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Constants;
using BRARENEX.Workflow.Apis.Helper;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.ServerResourcesReport;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The organizations' SharePoint sites and their users, who are directory users of the
    /// site's organization.
    /// </summary>
    public class SharePointSiteTransaction : ISharePointSiteTransaction, ISharePointServerTransaction
    {
        /// <summary>
        /// Takes a site that exists on the SharePoint server into the named organization of the
        /// customer, which is made when there is none.
        /// </summary>
        public SharePointSiteDto ImportSharePointSite(SharePointSiteDto input)
        {
            // Asks the server for the site first, so if that call throws, nothing in the panel has
            // changed yet.
            ManagedServers.Run(ManagedServers.SharePoint, "Get-SPSite", new { Identity = input.Url });
            // The URL comparison ignores case, so a URL that differs only in letter case counts as
            // the same site; this check also matches sites marked deleted, since DeletedBy is not
            // tested.
            if (DataStore.Find<SharePointSite>(s => string.Equals(s.Url, input.Url, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new SystemLevelException("The site is in the panel already.", ErrorCodes.AlreadyExist);
            }
            var organization = Organizations.Claim(input.SystemName, null, input.CustomerId, null, false);
            organization.IsSharePoint = true;
            // An organization that already has a SharePoint URL keeps it, so importing a second
            // site leaves the first site's URL in place.
            organization.SharePointUrl = organization.SharePointUrl ?? input.Url;
            DataStore.Update(organization);
            // The new record's Id is copied onto the input, which is then returned as the result.
            input.Id = DataStore.Insert(new SharePointSite
            {
                OrganizationId = organization.Id,
                ServerId = ManagedServers.ServerOf(ManagedServers.SharePoint).Id,
                Url = input.Url
            }).Id;
            return input;
        }

        #region Sites

        /// <summary>
        /// Stores the site. A site collection waits for approval before it is made on the server;
        /// a subsite is made at once under its parent's URL, in its parent's organization.
        /// </summary>
        public int AddSharePointSite(SharePointSite site)
        {
            // A non-zero ParentSiteId makes a subsite; with 0 the site collection is only stored
            // and no command runs here.
            if (site.ParentSiteId != 0)
            {
                var parent = DataStore.Find<SharePointSite>(site.ParentSiteId);
                // The subsite takes its parent's organization and server, whatever the caller set
                // on it.
                site.OrganizationId = parent.OrganizationId;
                site.ServerId = parent.ServerId;
                // Example: a parent at URL P and the name Team give P/Team.
                site.Url = parent.Url + "/" + site.Name;
                // New-SPWeb runs before the insert, so a failed command stores no subsite.
                ManagedServers.Run(ManagedServers.SharePoint, "New-SPWeb", new { Identity = site.Url, site.Name, Site = parent.Url });
            }
            return DataStore.Insert(site).Id;
        }

        /// <summary>
        /// Finds only a site collection that is not deleted; a subsite id or a deleted site gives
        /// null.
        /// </summary>
        public SharePointSite GetActiveSharePointSite(int sharePointSiteId)
        {
            return DataStore.Find<SharePointSite>(s => s.Id == sharePointSiteId && s.ParentSiteId == 0 && s.DeletedBy == null);
        }

        /// <summary>
        /// Finds only a subsite that is not deleted; a site collection id gives null.
        /// </summary>
        public SharePointSite GetActiveSharePointSubSite(int sharePointSubSiteId)
        {
            return DataStore.Find<SharePointSite>(s => s.Id == sharePointSubSiteId && s.ParentSiteId != 0 && s.DeletedBy == null);
        }

        /// <summary>
        /// Throws NotFound for a missing, deleted or subsite id, so the user methods that call it
        /// accept site collections only.
        /// </summary>
        public SharePointSite GetSharePointSite(int siteId)
        {
            var site = GetActiveSharePointSite(siteId);
            if (site == null)
            {
                throw new SystemLevelException(Errors.SharePoint.SharePointSiteNotFound, ErrorCodes.NotFound);
            }
            return site;
        }

        /// <summary>
        /// A zero sharePointSiteId, a zero status or a false onlyPrimary each drop that condition;
        /// Search applies the user's reach, the organization and the search text.
        /// </summary>
        public (IEnumerable<SharePointSite> Result, int Total) GetAllSharePointSite(int skip, int pageSize, int userId, string searchText, bool onlyPrimary, int organizationId, int sharePointSiteId, int status, string sort, string sortType)
        {
            return Search(s => (!onlyPrimary || s.ParentSiteId == 0) && (sharePointSiteId == 0 || s.Id == sharePointSiteId) && (status == 0 || s.StatusId == status),
                skip, pageSize, userId, searchText, organizationId, sort, sortType);
        }

        public (IEnumerable<SharePointSite> Result, int Total) GetAllSharePointSubSites(int skip, int pageSize, int userId, string searchText, int organizationId, int parentSiteId)
        {
            // Returns only the children of parentSiteId, with the same reach and search rules as
            // Search and no sort.
            return Search(s => s.ParentSiteId == parentSiteId, skip, pageSize, userId, searchText, organizationId, null, null);
        }

        /// <summary>
        /// The role definitions (permission levels) the SharePoint server has.
        /// </summary>
        public (IEnumerable<SiteRole> Result, int Total) GetSharePointSiteRoles(int siteId, int skip, int take)
        {
            // Every call asks the server for the roles; Total is the full count, and Slice gives
            // the page.
            var roles = Roles();
            return (Slice(roles, skip, take), roles.Count);
        }

        /// <summary>
        /// Removes the site collection with its subsites and users.
        /// </summary>
        public void DeleteSharePointSite(int sharePointSiteId, int userId)
        {
            // The server's site collection goes first, then the panel rows; Remove skips the
            // server call for a site still awaiting approval.
            Remove(DataStore.Find<SharePointSite>(sharePointSiteId));
            // Soft-deletes the collection and each of its subsites not yet deleted, all stamped
            // with the same userId.
            foreach (var site in DataStore.Where<SharePointSite>(s => (s.Id == sharePointSiteId || s.ParentSiteId == sharePointSiteId) && s.DeletedBy == null))
            {
                site.DeletedBy = userId;
                DataStore.Update(site);
            }
            // The user rows with this collection's SiteId are removed outright, not marked.
            DataStore.Delete<SharePointUserDto>(u => u.SiteId == sharePointSiteId);
        }

        public void DeleteSharePointSubSite(int sharePointSubSiteId, int userId)
        {
            var site = DataStore.Find<SharePointSite>(sharePointSubSiteId);
            // Removes the web on the server before the row is marked, so a failed command leaves
            // the subsite active in the panel.
            ManagedServers.Run(ManagedServers.SharePoint, "Remove-SPWeb", new { Identity = site.Url });
            site.DeletedBy = userId;
            DataStore.Update(site);
        }

        public Server GetServer(int serverId)
        {
            return DataStore.Find<Server>(serverId);
        }

        /// <summary>
        /// Removes the site collection from its server, unless it still waits for approval.
        /// </summary>
        internal static void Remove(SharePointSite site)
        {
            // A site awaiting approval was never made on the server, so there is nothing there to
            // remove.
            if (site.ActionStatus != SharePointSiteMigration.ApprovalPending)
            {
                ManagedServers.Run(ManagedServers.SharePoint, "Remove-SPSite", new { Identity = site.Url });
            }
        }

        /// <summary>
        /// The site collection's usage now; null when its server does not have it.
        /// </summary>
        internal static ServerResourceUsageDto Usage(int siteId)
        {
            var site = DataStore.Find<SharePointSite>(siteId);
            // A SystemLevelException from Get-SPSite is taken to mean the server lacks the site,
            // and the report is then null.
            try
            {
                ManagedServers.Run(ManagedServers.SharePoint, "Get-SPSite", new { Identity = site.Url });
            }
            catch (SystemLevelException)
            {
                return null;
            }
            // The counts come from the panel: every user row of the site and every subsite not
            // deleted; CollectedDate is the UTC time of the call.
            return new ServerResourceUsageDto
            {
                ReportType = ReportTypeSettings.SPSite,
                ObjectId = siteId,
                Server = DataStore.Find<Server>(site.ServerId),
                Url = site.Url,
                UsersCount = DataStore.Where<SharePointUserDto>(u => u.SiteId == siteId).Count,
                SubSitesCount = DataStore.Where<SharePointSite>(s => s.ParentSiteId == siteId && s.DeletedBy == null).Count,
                CollectedDate = DateTime.UtcNow
            };
        }

        /// <summary>
        /// The active sites of the organizations the user reaches (of the one organization when
        /// given) whose name or URL holds the search text.
        /// </summary>
        private static (IEnumerable<SharePointSite> Result, int Total) Search(Func<SharePointSite, bool> filter, int skip, int pageSize, int userId, string searchText, int organizationId, string sort, string sortType)
        {
            // Only the organizations the user can reach; sites outside them never show, even when
            // organizationId names one.
            var reached = Organizations.ReachedBy(userId);
            // An organizationId of 0 means every reached organization; the caller's filter is
            // tested last.
            var found = DataStore.Where<SharePointSite>(s => s.DeletedBy == null && reached.Contains(s.OrganizationId)
                                                            && (organizationId == 0 || s.OrganizationId == organizationId)
                                                            && (s.Name.Matches(searchText) || s.Url.Matches(searchText)) && filter(s));
            // Total counts every match before paging, so the caller can work out the number of
            // pages.
            return (Slice(found.SortBy(sort, sortType).ToList(), skip, pageSize), found.Count);
        }

        private static List<T> Slice<T>(List<T> records, int skip, int take)
        {
            // A take below 1 means all records after skip. Example: with 25 records and skip 20, a
            // take of 10 gives 5, and a take of 0 gives the same 5.
            return records.Skip(skip).Take(take < 1 ? records.Count : take).ToList();
        }

        #endregion

        #region Users

        /// <summary>
        /// Puts a directory user of the site's organization on the site: an existing account, or a
        /// new one made in the directory.
        /// </summary>
        public SharePointUserDto AddSharePointUser(SharePointUserDto input, int siteId, int createdBy)
        {
            // Fails first on a missing, deleted or subsite id and then on an unknown role, before
            // any account is touched.
            var site = GetSharePointSite(siteId);
            var roles = CheckRoles(input.Roles);
            ActiveDirectoryObjectDto account;
            // A non-zero ActiveDirectoryObjectId picks an existing account; 0 makes a new account
            // from the input's name, display name and password.
            if (input.ActiveDirectoryObjectId != 0)
            {
                account = DirectoryObjects.Find(input.ActiveDirectoryObjectId, site.OrganizationId, ActiveDirectoryObjectDto.User);
                // An account can be on a site only once; a second add is refused with
                // AlreadyExist.
                if (DataStore.Find<SharePointUserDto>(u => u.SiteId == siteId && u.ActiveDirectoryObjectId == account.Id) != null)
                {
                    throw new SystemLevelException("The user is on the site already.", ErrorCodes.AlreadyExist);
                }
            }
            else
            {
                account = DirectoryObjects.Add(new ActiveDirectoryObjectDto
                {
                    OrganizationId = site.OrganizationId,
                    SystemName = input.UserName,
                    DisplayName = input.DisplayName,
                    Password = input.Password
                }, ActiveDirectoryObjectDto.User);
            }
            // The name and display name come from the account, not the input, so the record
            // matches the directory.
            var user = new SharePointUserDto
            {
                SiteId = siteId,
                ActiveDirectoryObjectId = account.Id,
                UserName = account.SystemName,
                DisplayName = account.DisplayName,
                Roles = roles,
                CreatedBy = createdBy
            };
            // The user is made on the server before the row is inserted, so a failed command
            // stores no user row.
            ManagedServers.Run(ManagedServers.SharePoint, "New-SPUser", new { Identity = Identity(user), Web = site.Url, UserAlias = user.UserName, user.DisplayName, user.Roles });
            return DataStore.Insert(user);
        }

        public SharePointUserDto GetSharePointUserDetails(int sharePointUserId)
        {
            var user = DataStore.Find<SharePointUserDto>(sharePointUserId);
            if (user == null)
            {
                throw new SystemLevelException("SharePoint user not found.", ErrorCodes.NotFound);
            }
            return user;
        }

        /// <summary>
        /// Takes the user off the site; its directory account stays.
        /// </summary>
        public ResponseDto DeleteSharePointSiteUser(int userId, int deletedBy)
        {
            // userId is the SharePoint user record's id; NotFound when there is no such record.
            var user = GetSharePointUserDetails(userId);
            // The user is removed from the server before its row is deleted.
            ManagedServers.Run(ManagedServers.SharePoint, "Remove-SPUser", new { Identity = Identity(user) });
            DataStore.Delete<SharePointUserDto>(userId);
            return new ResponseDto { IsSuccess = true, Id = userId, Message = "SharePoint user deleted." };
        }

        public ResponseDto ChangeSharePointUserPassword(int siteId, int userId, SharePointUserChangePasswordDto passwordDto)
        {
            // FindUser makes sure the user is on that site; only the directory password changes,
            // and no SharePoint command runs.
            DirectoryObjects.SetPassword(Account(FindUser(siteId, userId)), passwordDto.Password);
            return new ResponseDto { IsSuccess = true, Id = userId, Message = "Password changed." };
        }

        public UserGeneralProfileDto UpdateSharePointUserProperties(int siteId, int userId, SharePointGeneralProfileDto userProfileDto)
        {
            var user = FindUser(siteId, userId);
            var account = Account(user);
            // The profile goes into the directory first. The display name that results is copied
            // to the record and sent to the server before the record is saved.
            DirectoryObjects.ApplyProfile(account, userProfileDto);
            DirectoryObjects.Update(account);
            user.DisplayName = account.DisplayName;
            ManagedServers.Run(ManagedServers.SharePoint, "Set-SPUser", new { Identity = Identity(user), user.DisplayName });
            DataStore.Update(user);
            return DirectoryObjects.ToProfile(account);
        }

        public UserGeneralProfileDto GetSharePointUserProperties(int siteId, int userId)
        {
            return DirectoryObjects.ToProfile(Account(FindUser(siteId, userId)));
        }

        /// <summary>
        /// The directory users of the site's organization that are not on the site.
        /// </summary>
        public List<ActiveDirectoryObjectDto> GetExistingSharePointUsers(int siteId)
        {
            var site = GetSharePointSite(siteId);
            // Collects the directory object ids already on the site, so they can be left out of
            // the organization's users.
            var onSite = DataStore.Where<SharePointUserDto>(u => u.SiteId == siteId).Select(u => u.ActiveDirectoryObjectId).ToList();
            return DirectoryObjects.Search(site.OrganizationId, ActiveDirectoryObjectDto.User, null).Where(a => !onSite.Contains(a.Id)).ToList();
        }

        internal static SharePointUserDto FindUser(int siteId, int userId)
        {
            // Both the id and the site must match, so a valid id from another site gives NotFound.
            var user = DataStore.Find<SharePointUserDto>(u => u.Id == userId && u.SiteId == siteId);
            if (user == null)
            {
                throw new SystemLevelException("SharePoint user not found.", ErrorCodes.NotFound);
            }
            return user;
        }

        /// <summary>
        /// The roles, each one a role definition of the SharePoint server; none for null.
        /// </summary>
        internal static List<string> CheckRoles(List<string> roles)
        {
            // Asks the server for its role definitions on every call; names are compared
            // case-sensitively.
            var known = Roles().Select(r => r.RoleName).ToList();
            // Only the first unknown name is reported. Example: if the server has Read and
            // Contribute, then [Read, Owner] throws Unknown role: Owner.
            var unknown = (roles ?? new List<string>()).FirstOrDefault(r => !known.Contains(r));
            if (unknown != null)
            {
                throw new SystemLevelException("Unknown role: " + unknown, ErrorCodes.InvalidData);
            }
            // Null becomes an empty list, so a user can hold no roles.
            return roles ?? new List<string>();
        }

        /// <summary>
        /// The user on the SharePoint server: its account on the site's URL.
        /// </summary>
        internal static string Identity(SharePointUserDto user)
        {
            // Joins the site URL and the user name with a bar: site URL P and user name jdoe give
            // P|jdoe. The site is looked up by id with no DeletedBy test.
            return DataStore.Find<SharePointSite>(user.SiteId).Url + "|" + user.UserName;
        }

        private static ActiveDirectoryObjectDto Account(SharePointUserDto user)
        {
            return DirectoryObjects.Find(user.ActiveDirectoryObjectId, 0, ActiveDirectoryObjectDto.User);
        }

        private static List<SiteRole> Roles()
        {
            // Each returned object's Name becomes the role name, and its Description becomes the
            // definition text.
            return ManagedServers.Run(ManagedServers.SharePoint, "Get-SPRoleDefinition", new { })
                .Select(r => new SiteRole { RoleName = Convert.ToString(r["Name"]), RoleDefinition = Convert.ToString(r["Description"]) })
                .ToList();
        }

        #endregion
    }
}

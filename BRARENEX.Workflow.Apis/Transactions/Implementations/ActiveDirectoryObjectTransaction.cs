/*
 * Creates, reads, searches, updates and deletes directory users, contacts and groups. Each request
 * goes to DirectoryObjects together with the object kind it concerns: User, Contact or Group.
 * Every object made here is marked as a customer object before it is added. Lookups by id go
 * through DirectoryObjects.Find, and every update or delete finds the object first. One profile
 * lookup instead asks the Active Directory server directly with Get-ADUser and checks the
 * account's organizational unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Models.API;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Directory users, contacts and groups, made and changed on the Active Directory server and
    /// kept in the store.
    /// </summary>
    public class ActiveDirectoryObjectTransaction : IActiveDirectoryObjectTransaction
    {
        /// <summary>
        /// A new user gets a password of its own and, where its profile leaves them empty, its
        /// customer's profile defaults.
        /// </summary>
        public ActiveDirectoryObjectDto AddActiveDirectoryUser(ActiveDirectoryObjectDto input)
        {
            // The password is checked before the organization or the defaults are read, so a
            // refused password stops the call before any lookup.
            DirectoryObjects.CheckPassword(input.Password);
            var organization = Organizations.FindWithDirectory(input.OrganizationId, null);
            // Defaults are looked up by the organization's customer, not by the organization
            // itself.
            var defaults = DataStore.Find<ProfileDefaultDto>(d => d.CustomerId == organization.CustomerId);
            if (defaults != null)
            {
                // ?? fills only null fields, so an empty string sent by the caller is kept rather
                // than replaced by the default.
                input.Company = input.Company ?? defaults.Company;
                input.Department = input.Department ?? defaults.Department;
                input.Office = input.Office ?? defaults.Office;
                input.City = input.City ?? defaults.City;
                input.Country = input.Country ?? defaults.Country;
            }
            // Overwrites any UserType the caller sent.
            input.UserType = ApiUserType.Customer.ToString();
            return DirectoryObjects.Add(input, ActiveDirectoryObjectDto.User);
        }

        public ActiveDirectoryObjectDto AddActiveDirectoryContact(ActiveDirectoryObjectDto input)
        {
            if (string.IsNullOrEmpty(input.Email) || input.Email.IndexOf('@') < 1)
            {
                throw new SystemLevelException("A contact needs an e-mail address.", ErrorCodes.InvalidData);
            }
            // Without a SystemName, the display name is used.
            input.SystemName = input.SystemName ?? input.DisplayName;
            input.UserType = ApiUserType.Customer.ToString();
            return DirectoryObjects.Add(input, ActiveDirectoryObjectDto.Contact);
        }

        public ActiveDirectoryObjectDto AddActiveDirectoryGroup(ActiveDirectoryObjectDto input)
        {
            input.SystemName = input.SystemName ?? input.DisplayName;
            input.UserType = ApiUserType.Customer.ToString();
            return DirectoryObjects.Add(input, ActiveDirectoryObjectDto.Group);
        }

        /// <summary>
        /// Always looks up a User, despite the method's wider name. The password change and the
        /// status update rely on this.
        /// </summary>
        public ActiveDirectoryObjectDto GetOrganizationObjectById(int userId)
        {
            return DirectoryObjects.Find(userId, 0, ActiveDirectoryObjectDto.User);
        }

        public ActiveDirectoryObjectDto GetContactObjectById(int contactId)
        {
            return DirectoryObjects.Find(contactId, 0, ActiveDirectoryObjectDto.Contact);
        }

        public ActiveDirectoryObjectDto GetGroupObjectById(int groupId)
        {
            return DirectoryObjects.Find(groupId, 0, ActiveDirectoryObjectDto.Group);
        }

        public List<ActiveDirectoryObjectDto> GetActiveDirectoriesBySearchCriteria(string searchText, int orgId, string userType)
        {
            return Search(searchText, orgId, userType, ActiveDirectoryObjectDto.User);
        }

        public List<ActiveDirectoryObjectDto> GetActiveDirectoryContactsBySearchCriteria(string searchText, int orgId, string userType)
        {
            return Search(searchText, orgId, userType, ActiveDirectoryObjectDto.Contact);
        }

        public List<ActiveDirectoryObjectDto> GetActiveDirectoriesGroupBySearchCriteria(string searchText, int orgId, string userType)
        {
            return Search(searchText, orgId, userType, ActiveDirectoryObjectDto.Group);
        }

        public ResponseDto ChangeActiveDirectoryPassword(int userId, ActiveDirectoryChangePasswordDto input)
        {
            // Because the user is found first, only a User id can have its password set.
            DirectoryObjects.SetPassword(GetOrganizationObjectById(userId), input.Password);
            return new ResponseDto { IsSuccess = true, Id = userId, Message = "Password changed." };
        }

        public UserGeneralProfileDto GetActiveDirectoryObjectGeneralProperties(int objectId, string objectType)
        {
            return DirectoryObjects.ToProfile(DirectoryObjects.Find(objectId, 0, objectType));
        }

        public UserGeneralProfileDto GetActiveDirectoryObjectGeneralProperties(string userName, string subOu)
        {
            // Single() throws unless exactly one account comes back.
            var found = ManagedServers.Run(ManagedServers.ActiveDirectory, "Get-ADUser", new { Identity = userName }).Single();
            object path;
            // The return value is ignored. A missing Path leaves path null, which Convert.ToString
            // turns into an empty string.
            found.TryGetValue("Path", out path);
            // The path must begin with "OU=" + subOu + ",", ignoring case. With subOu "Sales",
            // "OU=Sales,DC=corp" matches but "OU=SalesEast,DC=corp" does not. An empty or null
            // subOu skips the check; with a subOu set, a missing path fails.
            if (!string.IsNullOrEmpty(subOu) && !Convert.ToString(path).StartsWith("OU=" + subOu + ",", StringComparison.OrdinalIgnoreCase))
            {
                throw new SystemLevelException("The account is not in that organizational unit.", ErrorCodes.NotFound);
            }
            var item = new ActiveDirectoryObjectDto();
            DirectoryObjects.Read(found, item);
            return DirectoryObjects.ToProfile(item);
        }

        public ActiveDirectoryObjectDto UpdateActiveDirectoryUserStatus(int userId, ActiveDirectoryObjectStatusDto statusDto)
        {
            var user = GetOrganizationObjectById(userId);
            // Only IsEnabled changes, and the returned object is the same one passed to Update.
            user.IsEnabled = statusDto.IsEnabled;
            DirectoryObjects.Update(user);
            return user;
        }

        public ResponseDto DeleteActiveDirectoryObject(int objectId, string objectType)
        {
            // The single object is wrapped in a list for DirectoryObjects.Delete.
            DirectoryObjects.Delete(new List<ActiveDirectoryObjectDto> { DirectoryObjects.Find(objectId, 0, objectType) });
            return new ResponseDto { IsSuccess = true, Id = objectId, Message = "Deleted." };
        }

        private static List<ActiveDirectoryObjectDto> Search(string searchText, int orgId, string userType, string objectType)
        {
            // UserType is filtered with ordinal == after the server search. So "customer" does not
            // match "Customer", and a null userType matches only objects whose UserType is null.
            return DirectoryObjects.Search(orgId, objectType, searchText).Where(o => o.UserType == userType).ToList();
        }
    }
}

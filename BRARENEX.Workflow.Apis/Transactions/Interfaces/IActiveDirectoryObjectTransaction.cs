/*
 * Declares the directory operations on users, contacts and groups. These cover adding each kind,
 * reading each by id and searching each within an organization. They also cover changing a user's
 * password and status, reading general profiles and deleting objects.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Directory users, contacts and groups by their own ids.
    /// </summary>
    public interface IActiveDirectoryObjectTransaction
    {
        ActiveDirectoryObjectDto AddActiveDirectoryUser(ActiveDirectoryObjectDto input);
        ActiveDirectoryObjectDto AddActiveDirectoryContact(ActiveDirectoryObjectDto input);
        ActiveDirectoryObjectDto AddActiveDirectoryGroup(ActiveDirectoryObjectDto input);
        ActiveDirectoryObjectDto GetOrganizationObjectById(int userId);
        ActiveDirectoryObjectDto GetContactObjectById(int contactId);
        ActiveDirectoryObjectDto GetGroupObjectById(int groupId);
        /// <summary>
        /// The three searches share one shape: search text, organization id and userType, each over
        /// its own kind of object.
        /// </summary>
        List<ActiveDirectoryObjectDto> GetActiveDirectoriesBySearchCriteria(string searchText, int orgId, string userType);
        List<ActiveDirectoryObjectDto> GetActiveDirectoryContactsBySearchCriteria(string searchText, int orgId, string userType);
        List<ActiveDirectoryObjectDto> GetActiveDirectoriesGroupBySearchCriteria(string searchText, int orgId, string userType);
        ResponseDto ChangeActiveDirectoryPassword(int userId, ActiveDirectoryChangePasswordDto input);
        /// <summary>
        /// This overload finds the object by its id and objectType; the one below looks it up by
        /// account name and sub-OU.
        /// </summary>
        UserGeneralProfileDto GetActiveDirectoryObjectGeneralProperties(int objectId, string objectType);
        /// <summary>
        /// The general profile of an account that exists in the directory, read from the directory.
        /// </summary>
        UserGeneralProfileDto GetActiveDirectoryObjectGeneralProperties(string userName, string subOu);
        ActiveDirectoryObjectDto UpdateActiveDirectoryUserStatus(int userId, ActiveDirectoryObjectStatusDto statusDto);
        /// <summary>
        /// Deletion takes the same id-and-type pair as the profile overload above and answers with
        /// a ResponseDto.
        /// </summary>
        ResponseDto DeleteActiveDirectoryObject(int objectId, string objectType);
    }
}

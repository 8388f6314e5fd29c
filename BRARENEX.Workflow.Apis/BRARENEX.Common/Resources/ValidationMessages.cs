/*
 * Holds fixed texts for public folder and email address operations, and looks up message texts
 * that the store keeps by id. GetResourceById goes to DataStore on each call, and a stored record
 * wins over the text the caller passes in.
 */
using BRARENEX.DAL;

namespace BRARENEX.Common.Resources
{
    public static class ValidationMessages
    {
        /// <summary>
        /// These are constants, so other assemblies compile their values in and see a change only
        /// after they are rebuilt.
        /// </summary>
        public const string InvalidSearchCriteria = "Invalid search criteria.";
        public const string PublicFolderRetFailed = "The public folders could not be retrieved.";
        public const string InvalidExchangePublicFolderDetails = "Invalid public folder details.";
        public const string PublicFolderCreationFailed = "The public folder could not be created.";
        public const string PublicFolderDeletionFailed = "The public folder could not be deleted.";
        /// <summary>
        /// From here the failure and success texts come in pairs, one pair per property, permission
        /// or sender change.
        /// </summary>
        public const string PublicFolderGenPropUpdFailed = "The general properties could not be updated.";
        public const string PublicFolderGenPropUpdSucc = "General properties updated.";
        public const string PublicFolderAdvPropUpdFailed = "The advanced properties could not be updated.";
        public const string PublicFolderAdvPropUpdSucc = "Advanced properties updated.";
        public const string Publicfolderorserveriddoesnotexist = "The public folder or its server does not exist.";
        public const string PublicFolderPermUpdFailed = "The permissions could not be updated.";
        public const string PublicFolderPermUpdSucc = "Permissions updated.";
        public const string PublicFolderAcceptedSendersAddFail = "The accepted senders could not be added.";
        public const string PublicFolderAcceptedSendersAddSucc = "Accepted senders added.";
        public const string PublicFolderAcceptedSendersRemoveFail = "The accepted senders could not be removed.";
        public const string PublicFolderAcceptedSendersRemoveSucc = "Accepted senders removed.";
        public const string PublicFolderRejectedSendersAddFail = "The rejected senders could not be added.";
        public const string PublicFolderRejectedSendersAddSucc = "Rejected senders added.";
        public const string PublicFolderRejectedSendersRemoveFail = "The rejected senders could not be removed.";
        public const string PublicFolderRejectedSendersRemoveSucc = "Rejected senders removed.";
        public const string EmailAddressAddFailed = "The email address could not be added.";
        public const string EmailAddressNotRemoved = "The email address could not be removed.";
        public const string PublicFolderNotFound = "The public folder was not found.";
    }

    /// <summary>
    /// A message text the panel keeps by id.
    /// </summary>
    public class ResourceTextDto
    {
        /// <summary>
        /// The key that GetResourceById asks DataStore for.
        /// </summary>
        public int Id { get; set; }
        public string Value { get; set; }
    }

    public static class ResourceLookupCache
    {
        /// <summary>
        /// The stored text of the id, or the fallback when there is none.
        /// </summary>
        public static string GetResourceById(int resourceId, string fallback)
        {
            var text = DataStore.Find<ResourceTextDto>(resourceId);
            // The fallback is used only when there is no record: id 12 with no record gives the
            // fallback, while a record whose Value is null gives null.
            return text == null ? fallback : text.Value;
        }
    }
}

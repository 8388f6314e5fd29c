/*
 * Declares public folder operations for the Exchange server role, keyed by publicFolderId.
 * Creation returns a PFTreeDto. Details, permissions and email addresses pass as raw
 * Newtonsoft.Json JObject values rather than typed dtos, so callers must know the property names
 * inside them.
 */
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Shared;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Exchange public folders: the panel's records of them.
    /// </summary>
    public interface IExchangePublicFolderTransaction
    {
        PaginationDto<object> GetAllExchangePublicFolders(ExchangePublicFolderSearchDto searchDto);
        PFTreeDto InsertExchangePublicFolder(ExchangePublicFolderDto input);
        /// <summary>
        /// Takes the permissions as a JObject together with an SMTP IP address string. It returns
        /// nothing, so a failure cannot be reported through the return value.
        /// </summary>
        void SaveExchangePublicFolderPermissions(JObject permission, int publicFolderId, string smtpIpAddress);
        JObject GetExchangePublicFolderDetails(int publicFolderId);
        string GetPublicFolderServer(int publicFolderId);
        PFTreeDto GetPublicFolderl(int publicFolderId);
        bool DeleteExchangePublicFolder(int publicFolderId);
        bool UpdateExchangePublicFolderGeneralProperties(int publicFolderId, ExchangePublicFolderGeneralPropertiesDto input);
        ExchangePublicFolderGeneralPropertiesDto GetExchangePublicFolderGeneralProperties(int publicFolderId);
        bool UpdateExchangePublicFolderAdvancedProperties(int publicFolderId, ExchangePublicFolderAdvancedPropertiesDto input);
        ExchangePublicFolderAdvancedPropertiesDto GetExchangePublicFolderAdvancedProperties(int publicFolderId);
        string GetPublicFolderUniqueName(int publicFolderId);
        JObject GetPublicFolderPermissions(int publicFolderId);
        /// <summary>
        /// Takes the default rights as a separate JObject, next to the typed client permissions in
        /// UpdatePFClientPermission.
        /// </summary>
        bool UpdateExchangePublicFolderPermissions(int publicFolderId, JObject dfltRights, UpdatePFClientPermission input);
        JObject GetPublicFolderEmailAddresses(int publicFolderId);
        ExchangePublicFolderEmailAddressDto AddPublicFolderSMTPAliases(int publicFolderId, AddRecipientEmailAddressDto input);
        ExchangePublicFolderEmailAddressDto DeletePublicFolderEmailAddresses(int publicFolderId, DeleteRecipientEmailAddressDto mbxDet);
        /// <summary>
        /// Returns a StatusDto, while the property updates above return bool.
        /// </summary>
        StatusDto EnableDisablePublicFolder(int publicFolderId, ExchangePublicFolderEnableDisableDto pfDet);
    }
}

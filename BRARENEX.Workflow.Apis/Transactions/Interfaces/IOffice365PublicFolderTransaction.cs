/*
 * Declares the Office 365 counterpart of the public folder operations, keyed by publicFolderId.
 * Listing returns a DataResultSet of grid rows and creation returns a PFTreeDto. Details,
 * permissions and email addresses come back as JObject values. Unlike the Exchange server version,
 * it also handles senders and forwarding.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Shared;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Office 365 public folders: the panel's records of them and their settings online.
    /// </summary>
    public interface IOffice365PublicFolderTransaction
    {
        DataResultSet<O365PublicFolderGridDto> GetAllO365PublicFolders(O365PublicFolderSearchDto searchDto);
        PFTreeDto AddO365PublicFolder(O365PublicFolderDto input);
        JObject GetExchangePublicFolderDetails(int publicFolderId);
        bool DeleteExchangePublicFolder(int publicFolderId);
        bool UpdateExchangePublicFolderGeneralProperties(int publicFolderId, ExchangePublicFolderGeneralPropertiesDto input);
        ExchangePublicFolderGeneralPropertiesDto GetExchangePublicFolderGeneralProperties(int publicFolderId);
        bool UpdateExchangePublicFolderAdvancedProperties(int publicFolderId, ExchangePublicFolderAdvancedPropertiesDto input);
        ExchangePublicFolderAdvancedPropertiesDto GetExchangePublicFolderAdvancedProperties(int publicFolderId);
        JObject GetPublicFolderPermissions(int publicFolderId);
        /// <summary>
        /// Takes only typed client permissions, with no separate default-rights JObject.
        /// </summary>
        bool UpdateO365PublicFolderPermissions(int publicFolderId, UpdatePFClientPermission input);
        /// <summary>
        /// senderClass is a string naming which senders are read, and ChangePublicFolderSenders
        /// takes the same kind of string.
        /// </summary>
        List<ExchangeRecipientDto> GetPublicFolderSenders(int publicFolderId, string senderClass);
        /// <summary>
        /// The bool add sets the direction of the change for the recipients in input, so no
        /// separate remove call exists. Nothing is returned.
        /// </summary>
        void ChangePublicFolderSenders(int publicFolderId, string senderClass, ExchangeRecipientListDto input, bool add);
        JObject GetPublicFolderEmailAddresses(int publicFolderId);
        ExchangePublicFolderEmailAddressDto AddPublicFolderSMTPAliases(int publicFolderId, AddRecipientEmailAddressDto input);
        ExchangePublicFolderEmailAddressDto DeletePublicFolderEmailAddresses(int publicFolderId, DeleteRecipientEmailAddressDto mbxDet);
        ExchangeMailboxForwardingDto GetPublicFolderForwardingAddress(int publicFolderId);
        /// <summary>
        /// Returns an ExchangeMailboxForwardingDto, the same type it takes.
        /// </summary>
        ExchangeMailboxForwardingDto UpdatePublicFolderForwardingAddress(int publicFolderId, ExchangeMailboxForwardingDto input);
        StatusDto EnableDisablePublicFolder(int publicFolderId, ExchangePublicFolderEnableDisableDto pfDet);
    }
}

/*
 * Declares mail server operations for domains, mailboxes, email addresses and distribution lists,
 * followed by small interfaces for feature usage and cloud providers. Mailbox and address calls
 * are nested under both mailDomainId and mailBoxId. Distribution lists are addressed by listName
 * rather than an integer id. Domain, mailbox and address listings are paged through
 * GridResultsDto, while distribution lists come back as a plain list.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.CloudVirtualization;
using BRARENEX.Workflow.Apis.Models.MailDomain;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The mail server's domains, mailboxes, aliases and lists.
    /// </summary>
    public interface IMailDomainTransaction
    {
        GridResultsDto<MailDomainDto> ListAllMailDomains(MailDomainSearchDto searchDto);
        /// <summary>
        /// Adding and importing a domain take a customerId beside the dto, while a transfer takes
        /// only the domain id and a dto.
        /// </summary>
        MailDomainDto AddMailDomain(MailDomainDto input, int customerId);
        MailDomainDto GetMailDomainDetail(int mailDomainId);
        StatusDto DeleteMailDomain(int mailDomainId);
        MailDomainDto ImportMailDomain(ImportMailDomainDto input, int customerId);
        /// <summary>
        /// Lists the domains of one server by serverId, unlike ListAllMailDomains, which filters
        /// through a search dto.
        /// </summary>
        List<MailDomainDto> SystemMailDomainsList(int serverId);
        MailDomainDto TransferMailDomain(int mailDomainId, TransferMailDomainDto input);
        /// <summary>
        /// Reads information for the server identified by serverId, using the settings given in
        /// inputDto.
        /// </summary>
        MailServerInfoDto GetMailServerInfo(int serverId, InputMailServerSettingsDto inputDto);
        GridResultsDto<MailBoxDto> ListAllMailBoxes(int mailDomainId, MailBoxSearchDto searchDto);
        MailBoxDto AddMailBox(int mailDomainId, MailBoxDto input);
        MailBoxDto GetMailBoxDetail(int mailDomainId, int mailBoxId);
        MailBoxDto UpdateMailBox(int mailDomainId, int mailBoxId, UpdateMailBoxDto input);
        StatusDto DeleteMailBox(int mailDomainId, int mailBoxId);
        GridResultsDto<MailboxAliasDto> ListAllEmailAddresses(int mailDomainId, int mailBoxId, MailboxAliasSearchDto searchDto);
        MailboxAliasDto AddEmailAddress(int mailDomainId, int mailBoxId, MailboxAliasDto input);
        /// <summary>
        /// An email address is removed by its string value rather than by an id.
        /// </summary>
        StatusDto DeleteEmailAddress(int mailDomainId, int mailBoxId, string emailAddress);
        List<DistributionListDto> ListAllDistributionList(int mailDomainId);
        DistributionListDto AddDistributionList(int mailDomainId, DistributionListDto input);
        DistributionListDto GetDistributionListDetail(int mailDomainId, string listName);
        DistributionListDto UpdateDistributionList(int mailDomainId, string listName, DistributionListDto input);
        StatusDto DeleteDistributionList(int mailDomainId, string listName);
    }

    /// <summary>
    /// Taken by MailDomainsController, which calls none of their members.
    /// </summary>
    public interface IWebsitesTransaction
    {
    }

    public interface IDnsTransaction
    {
    }

    public interface IApplicationsTransaction
    {
    }

    public interface ICResourceTransaction
    {
        /// <summary>
        /// Counts what the user took of the policy's resources.
        /// </summary>
        void AddFeatureUsage(string policy, int apiUserId, int quantity);
    }

    /// <summary>
    /// The cloud providers and their machine templates.
    /// </summary>
    public interface IProviderTransaction
    {
        ProviderDto GetProviderById(int providerId);
        CloudOsTemplateDto GetCloudOsTemplateById(int cloudOsTemplateId);
        /// <summary>
        /// Unlike the other lookups here, fetching an export script also takes apiUserId.
        /// </summary>
        ExportScriptDto GetExportScriptById(int exportScriptId, int apiUserId);
        CloudTemplateDto GetCloudTemplateById(int cloudTemplateId);
    }
}

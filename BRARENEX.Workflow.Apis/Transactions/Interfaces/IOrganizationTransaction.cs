/*
 * Declares the contract for organizations and everything reached through them: per-service
 * listings, statistics, import, creation and deletion, suffixes, the directory objects inside an
 * organization, and the Office 365 organizations, offers and cloud agreements. Scoped members take
 * conditionalApiUserId and often a customerId as well. The directory-object members also pass a
 * dataSource string. Answers come as PagedResultDto for pages, plain DTOs or lists for single
 * reads and changes, ResponseDto for most deletions, and ServiceResult for the Office 365 side.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Customer;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Office365.CloudAgreement;
using BRARENEX.Workflow.Apis.Models.Office365.LicenseOffers;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.SharePoint;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Organizations, their services and their directory objects. conditionalApiUserId is null for
    /// an administrator, who reaches every customer's organizations; anyone else reaches only
    /// their own customer's.
    /// </summary>
    public interface IOrganizationTransaction
    {
        /// <summary>
        /// These two take only the organization id; unlike most members they receive no
        /// conditionalApiUserId.
        /// </summary>
        OrganizationDto GetOrganization(int organizationId);
        ExchangeLicense GetOrganizationExchangeLicense(int organizationId);
        /// <summary>
        /// Answers one page of customerId's organizations as PagedResultDto: pageNo and pageSize
        /// choose the page, sortColumn and sortOrder come as strings, and searchTerm, type and
        /// isOrganizationView arrive as they are.
        /// </summary>
        PagedResultDto<OrganizationDto> GetAllOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView);
        /// <summary>
        /// The four per-service listings share this parameter list exactly, so a call can be
        /// switched between them without changing its arguments.
        /// </summary>
        PagedResultDto<OrganizationDto> GetAllExchangeOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView);
        PagedResultDto<OrganizationDto> GetAllSharePointOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView);
        PagedResultDto<OrganizationDto> GetAllSkypeOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView);
        PagedResultDto<OrganizationDto> GetAllActiveDirectoryOrganizations(int customerId, int? conditionalApiUserId, string searchTerm, string type, int pageNo, int pageSize, string sortColumn, string sortOrder, bool isOrganizationView);
        /// <summary>
        /// The order here is organization, user, customer, while GetOrganizationSuffixes and the
        /// directory-object members put conditionalApiUserId first; the neighbours are ints, so a
        /// swapped argument still compiles.
        /// </summary>
        OrganizationStatsDto GetOrganizationStats(int organizationId, int? conditionalApiUserId, int customerId);
        /// <summary>
        /// Import and the Add members each take one input DTO, answer an OrganizationDto and take
        /// no conditionalApiUserId.
        /// </summary>
        OrganizationDto ImportOrganization(ImportOrganizationDto input);
        OrganizationDto AddExchangeOrganization(OrganizationDto input);
        /// <summary>
        /// Every per-service delete has this shape: the organization id plus conditionalApiUserId,
        /// answering ResponseDto.
        /// </summary>
        ResponseDto DeleteExchangeOrganization(int organizationId, int? conditionalApiUserId);
        /// <summary>
        /// Links the mailbox to the organization; false when the organization is not the caller's to use.
        /// </summary>
        bool AssociateExgMailbox(ExgMailboxDto mailbox, int? conditionalApiUserId, int organizationId);
        /// <summary>
        /// Answers a list rather than a page, chosen by customerId and the deviceType string, with
        /// no organization id.
        /// </summary>
        List<OrganizationDto> TransferExgOrganization(int? conditionalApiUserId, string deviceType, int customerId);
        OrganizationDto AddSharePointOrganization(SharePointOrganizationDto input);
        ResponseDto DeleteSharePointOrganization(int organizationId, int? conditionalApiUserId);
        OrganizationDto AddSkypeOrganization(SkypeOrganizationDto input);
        ResponseDto DeleteSkypeOrganization(int organizationId, int? conditionalApiUserId);
        ProfileDefaultDto AddUpdateOrgGenProfileDefaults(ProfileDefaultDto input);
        /// <summary>
        /// Unlike GetOrganizationADGroups it also takes primarySmtpAddress; both put
        /// conditionalApiUserId last, after the paging and sort arguments.
        /// </summary>
        PagedResultDto<ActiveDirectoryObjectDto> GetExistingOrganizationUsers(int organizationId, int customerId, string primarySmtpAddress, string searchTerm, int pageNo, int pageSize, string sortColumn, string sortOrder, int? conditionalApiUserId);
        PagedResultDto<ActiveDirectoryObjectDto> GetOrganizationADGroups(int organizationId, int customerId, string searchTerm, int pageNo, int pageSize, string sortColumn, string sortOrder, int? conditionalApiUserId);
        OrganizationDto AddActiveDirectoryOrganization(ActiveDirectoryOrganizationDto input);
        /// <summary>
        /// Answers an ActiveDirectoryObjectDto rather than an OrganizationDto, and takes a plain
        /// int userId instead of the nullable conditional id.
        /// </summary>
        ActiveDirectoryObjectDto AddActiveDirectorySubOrganization(ActiveDirectorySubOrganizationDto input, int userId);
        ResponseDto DeleteActiveDirectoryOrganization(int organizationId, int? conditionalApiUserId);
        /// <summary>
        /// Answers a SyncResultDto and uses the same organization, user, customer order as
        /// GetOrganizationStats.
        /// </summary>
        SyncResultDto TriggerOrganizationSync(int organizationId, int? conditionalApiUserId, int customerId);
        OrganizationDto ImportActiveDirectoryOrganization(ImportADOrganizationDto input);
        /// <summary>
        /// Names its paging arguments pageNumber and sortField, where the organization listings say
        /// pageNo and sortColumn.
        /// </summary>
        PagedResultDto<OrganizationSuffixDto> GetOrganizationSuffixes(int? conditionalApiUserId, int organizationId, string searchTerm, int pageNumber, int pageSize, string sortField, string sortOrder);
        OrganizationSuffixDto AddSuffix(int? conditionalApiUserId, int organizationId, OrganizationSuffixSearchDto input);
        ResponseDto DeleteSuffix(int? conditionalApiUserId, int organizationId, int suffixId);
        /// <summary>
        /// From here to MoveObjectToOu, except GetOrganizationByComputerApiUserId, members open
        /// with conditionalApiUserId and dataSource, and most end with organizationId and
        /// customerId.
        /// </summary>
        ResponseDto DeleteMultipleObjects(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId);
        List<ActiveDirectoryObjectDto> ToggleAdUserState(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId);
        ResponseDto ChangeAdUserPassword(int? conditionalApiUserId, string dataSource, AdUserPasswordDto input, int organizationId, int customerId);
        /// <summary>
        /// The Get members for general properties, account settings and details take a trailing
        /// objectType string; their Update and Set counterparts do not.
        /// </summary>
        UserGeneralProfileDto GetObjectGeneralProperties(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType);
        UserGeneralProfileDto UpdateObjectGeneralProperties(int? conditionalApiUserId, string dataSource, UserGeneralProfileDto userProfileDto, int organizationId, int customerId);
        ADUserAccountSettingDto GetObjectAccountSettings(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType);
        ADUserAccountSettingDto SetObjectAccountSettings(int? conditionalApiUserId, string dataSource, ADUserAccountSettingDto input, int organizationId, int customerId);
        AdObjectDto GetObjectDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId, string objectType);
        /// <summary>
        /// Breaks the pattern: name, description and objectType come as separate arguments, placed
        /// before customerId.
        /// </summary>
        AdObjectDto SetObjectDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, string name, string description, string objectType, int customerId);
        List<ActiveDirectoryObjectDto> GetGroupMembers(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId);
        /// <summary>
        /// The group is given by the trailing groupId, while GetGroupMembers names the group
        /// objectId.
        /// </summary>
        List<ActiveDirectoryObjectDto> UpdateGroupMembers(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId, int groupId);
        ActiveDirectoryObjectDto GetGroupAdmin(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId);
        ActiveDirectoryObjectDto UpdateGroupAdmin(int? conditionalApiUserId, string dataSource, GroupMangaedByDto input, int organizationId, int customerId);
        List<ActiveDirectoryObjectDto> GetObjectMemberOfDetails(int? conditionalApiUserId, string dataSource, int objectId, int organizationId, int customerId);
        /// <summary>
        /// The single objectId comes last here, whereas GetObjectMemberOfDetails takes it before
        /// organizationId.
        /// </summary>
        List<ActiveDirectoryObjectDto> UpdateObjectMemberOfDetails(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int customerId, int objectId);
        /// <summary>
        /// The first organization of the user's customer; null for an administrator or none.
        /// </summary>
        OrganizationDto GetOrganizationByComputerApiUserId(int? apiUserId);
        /// <summary>
        /// destId sits between organizationId and customerId; the answer is a list, not a page.
        /// </summary>
        List<ActiveDirectoryObjectDto> MoveObjectToOu(int? conditionalApiUserId, string dataSource, List<int> objectIds, int organizationId, int destId, int customerId);
        /// <summary>
        /// Members named Async return ServiceResult values themselves, not tasks, so they finish
        /// before returning; where they take a user it is a plain int.
        /// </summary>
        ServiceResult<DataDto<List<O365OrganizationDto>>> GetO365OrganizationsAsync(int apiUserId, int apiRoleId);
        /// <summary>
        /// The only member given an accessToken string, passed together with the input and the user
        /// id.
        /// </summary>
        ServiceResult<O365OrganizationDto> AddO365OrganizationsAsync(O365OrganizationDto input, int apiUserId, string accessToken);
        ServiceResult<ResponseDto> DeleteOrganizationAsync(int organizationId, int parentApiUserId);
        ServiceResult<GetO365OrgDetails> GetO365OrgDetailsAsync(int organizationId);
        ServiceResult<O365OrganizationDto> TransferO365OrganizationAsync(int organizationId, TransferO365Organization input, int apiUserId);
        ServiceResult<O365OrganizationDto> GetOrganizationByIdAsync(int organizationId, int apiUserId);
        ServiceResult<O365OrganizationResultDto> GetO365OrganizationExchangeOperationsAsync(int organizationId);
        ServiceResult<List<Office365OfferDto>> GetOffice365OfferAsync();
        ServiceResult<List<Office365OfferDto>> AddUpdateOffice365OffersAsync(Office365OffersDto input);
        /// <summary>
        /// The cloud-agreement pair also answers ServiceResult, though neither name ends in Async.
        /// </summary>
        ServiceResult<CustomerCloudAgreementDto> SetOrganizationCloudAgreementStatus(CustomerCloudAgreementDto input);
        ServiceResult<CustomerCloudAgreementDto> GetCustomerCloudAgreement(int organizationId);
        ServiceResult<List<Office365OfferDto>> UpdateOffersBillingCycleAsync();
        ServiceResult<ResponseDto> DeleteOffice365OffersAsync(string offerId);
        /// <summary>
        /// Each customer comes back as a string-keyed dictionary, not a typed DTO, so readers must
        /// know the keys.
        /// </summary>
        ServiceResult<List<Dictionary<string, object>>> GetO365CustomersAsync(string brokerId, string companyName);
        ServiceResult<O365OrganizationDto> ImportOffice365CustomerAsync(O365CustomerDto customerDto);
    }
}

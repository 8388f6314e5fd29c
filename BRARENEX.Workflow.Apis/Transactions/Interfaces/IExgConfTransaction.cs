using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The Exchange server roles' mailbox databases, public-folder mailboxes, ActiveSync policies
    /// and Outlook Anywhere, and the organizations' Exchange sync settings. A conditionalApiUserId
    /// of 0 reaches everything; another reaches only what is assigned to that user.
    /// </summary>
    public interface IExgConfTransaction
    {
        PagedResultDto<ExgMailboxDatabaseDto> GetAllExgMailBoxDB(ExgMailboxDatabaseSearchDto searchDto, int serverRoleId, int conditionalApiUserId, int userId);
        /// <summary>
        /// Makes the named databases the user's default (or archive) databases, in place of those it had.
        /// </summary>
        AssignExgMailboxResultDto AssignMailboxDB2User(int userId, List<string> databases, bool isArchive = false);
        ExgMailboxDatabaseDto AddExgMailboxDatabase(ExgAddMailboxDatabaseDto databaseDto, int serverRoleId);
        ExgMailboxDatabaseDto UpdateExgMailboxDatabase(ExgUpdateMailboxDatabaseDto databaseDto);
        ResponseDto DeleteExgMailboxDatabase(string mailboxDatabaseName, int serverRoleId);
        /// <summary>
        /// A serverRoleId of 0 lists the public-folder mailboxes of every Exchange server role.
        /// </summary>
        List<ExgPfMailboxDto> GetAllExgPfMailBoxes(int serverRoleId, int userId, int conditionalApiUserId);
        ExgPfMailboxDto AddExgPfMailBox(ExchangePfMailboxDto pfMailboxDto, int serverRoleId);
        ExgPfMailboxDto UpdateExgPfMailBox(UpdateExchangePfMailboxDto pfMailboxDto);
        ResponseDto DeleteExgPfMailBox(string pfMailboxName, int serverRoleId);
        /// <summary>
        /// Gives the user the named public-folder mailboxes of the role, in place of those it had there.
        /// </summary>
        List<ExgPfMailboxDto> AssignExgPfMailboxes(AssignExchangePfMailboxDto pfMailboxDto, int serverRoleId);
        List<ActiveSyncPolicyDto> GetActiveSyncPolicies(int serverRoleId);
        ActiveSyncPolicyDto AddActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto);
        ActiveSyncPolicyDto UpdateActiveSyncPolicy(int serverRoleId, ActiveSyncPolicyDto policyDto);
        ActiveSyncPolicyDto SetDefaultActiveSyncPolicy(int serverRoleId, string name);
        ResponseDto DeleteActiveSyncPolicy(int serverRoleId, string policyName);
        ActiveSyncPolicyDto GetActiveSyncPolicy(int serverRoleId, string policyName);
        /// <summary>
        /// Outlook Anywhere of every client access server, or of the one named.
        /// </summary>
        List<OutlookAnywhrDto> GetOutlookAnywhereServers(int serverRoleId, string casServer);
        OutlookAnywhrDto UpdateOutlookAnywhere(OutlookAnywhrDto outlookAnywhr, int serverRoleId);
        PagedResultDto<ExgOrganizationSyncDto> GetAllExchangeOrganizations(OrganizationSyncSearchDto orgSearch);
        ExgOrganizationSyncDto GetOrganizationSyncDetails(int organizationId);
        ExgOrganizationSyncDto SaveSyncMailboxDatabase(int organizationId, ExgUpdateOrganizationADSyncDto input);
        ExgOrganizationSyncDto UpdateResourceSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input);
        /// <summary>
        /// Switching directory sync on brings the organization's directory objects into the panel.
        /// </summary>
        ExgOrganizationSyncDto UpdateADSyncStatus(int organizationId, ExgUpdateOrganizationADSyncDto input);
        /// <summary>
        /// Takes the database that most of the organization's mailboxes are on, as Exchange reports it.
        /// </summary>
        ExgOrganizationSyncDto UpdateMailboxDatabaseName(int organizationId);
        /// <summary>
        /// True when a recipient's alias is already a mailbox of the organization.
        /// </summary>
        ProcessResult<bool> CheckAliasExistance(int organizationId, List<ExchangeRecipientDto> recipients);
    }
}

/*
 * Adds distribution-list management on top of the list operations shared through
 * IExchangeListTransaction. It covers creating, searching, reading and deleting lists, and editing
 * their administrators, members and advanced settings. Every per-list call is keyed by the integer
 * distributionListId. Most changes answer with an HttpResponseMessage, so callers read the outcome
 * from its status. A bulk pair checks an organization's rows and then imports them.
 */
using System.Collections.Generic;
using System.Net.Http;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExchangeDistributionListTransaction : IExchangeListTransaction
    {
        /// <summary>
        /// False when the alias or address is taken.
        /// </summary>
        bool AddExchangeDistributionList(ExchangeDistributionListDto input);
        ExchangeDistributionListsDto GetAllExchangeDistributionLists(ExchangeDistributionListSearchDto searchDto);
        /// <summary>
        /// Returns the lists found for the administrator described in administratorDto.
        /// </summary>
        IEnumerable<ExchangeDistributionListDto> GetExchangeListsByAdministrator(GetExchangeDistributionListByAdministratorDto administratorDto);
        ExchangeDistributionListDto GetExchangeDistributionList(int distributionListId);
        HttpResponseMessage DeleteExchangeDistributionList(int distributionListId);
        List<ExchangeRecipientDto> GetExchangeListAdministrators(int distributionListId);
        HttpResponseMessage AddExchangeListAdministrators(int distributionListId, ExchangeDistributionLisAdministratorsDto adminsDto);
        HttpResponseMessage DeleteExchangeListAdministrators(int distributionListId, ExchangeDistributionLisAdministratorsDto adminsDto);
        List<ExchangeRecipientDto> GetExchangeListMembers(int distributionListId);
        /// <summary>
        /// Sets the members to membersDto's (none when its Data is null), or else takes removeMembers' off.
        /// </summary>
        HttpResponseMessage UpdateExchangeListMembers(int distributionListId, ExchangeDistributionListMembersDto membersDto, ExchangeDistributionListMembersDto removeMembers);
        HttpResponseMessage AddExchangeListMember(int distributionListId, ExchangeRecipientDto member);
        bool IsUserDistributionListMember(int distributionListId, string emailAddress);
        ExchangeDistributionListAdvancePropertiesDto GetListProperties(int distributionListId);
        /// <summary>
        /// Returns an ExchangeDistributionListAdvancePropertiesDto, the same type it takes, rather
        /// than an HttpResponseMessage like the other updates here.
        /// </summary>
        ExchangeDistributionListAdvancePropertiesDto UpdateListSettings(int distributionListId, ExchangeDistributionListAdvancePropertiesDto input);
        /// <summary>
        /// The rows' problems; null when the organization has no Exchange organization.
        /// </summary>
        List<string> CheckBulkDistributionListFeasibility(int organizationId, ExchangeBulkDistributionListDto inputDto);
        /// <summary>
        /// Takes only the rows, with no organization id, unlike
        /// CheckBulkDistributionListFeasibility, whose row problems can be reviewed before this
        /// runs.
        /// </summary>
        ExchangeImportOutcomeDto ExchangeBulkDistributionImport(List<ExchangeBulkDistributionDto> items);
    }
}

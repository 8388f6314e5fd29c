/*
 * Manages Exchange distribution lists on top of the generic list base: lists are searched in the
 * panel's DataStore, while administrators and members are read and changed through the base's
 * Recipients and Change under the property names ManagedBy and Members. Member replacement runs
 * the Set command on the Exchange server directly. Bulk import first validates rows, collecting
 * problems per row in CheckBulkDistributionListFeasibility, and then creates them row by row in
 * ExchangeBulkDistributionImport, which stops at the first failure. The private helpers turn bulk
 * rows into list DTOs and recipient DTOs and build per-row outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Distribution lists: their administrators (ManagedBy) and members are recipients of their
    /// organization.
    /// </summary>
    public class ExchangeDistributionListTransaction : ExchangeListTransaction<ExchangeDistributionListDto>, IExchangeDistributionListTransaction
    {
        /// <summary>
        /// Property name handed to Recipients and Change, so administrator reads and edits target
        /// ManagedBy.
        /// </summary>
        private const string Administrators = "ManagedBy";
        /// <summary>
        /// Property name handed to Recipients and Change for the list's members.
        /// </summary>
        private const string Members = "Members";

        /// <summary>
        /// The kind handed to the base; UpdateExchangeListMembers builds its command as "Set-" +
        /// Kind, here Set-DistributionGroup.
        /// </summary>
        public ExchangeDistributionListTransaction() : base("DistributionGroup")
        {
        }

        public bool AddExchangeDistributionList(ExchangeDistributionListDto input)
        {
            return Create(input);
        }

        public ExchangeDistributionListsDto GetAllExchangeDistributionLists(ExchangeDistributionListSearchDto searchDto)
        {
            // OrganizationId 0 means every organization; otherwise only that organization's lists.
            // The search term may match the display name, alias or primary address.
            var found = DataStore.Where<ExchangeDistributionListDto>(l => (searchDto.OrganizationId == 0 || l.OrganizationId == searchDto.OrganizationId)
                                                                        && (l.DisplayName.Matches(searchDto.SearchTerm) || l.Alias.Matches(searchDto.SearchTerm) || l.PrimarySmtpAddress.Matches(searchDto.SearchTerm)));
            // Count is the number of matches before paging, so callers can work out the page count
            // while List holds only the requested page.
            return new ExchangeDistributionListsDto
            {
                List = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Page(searchDto.PageNo, searchDto.PageSize),
                Count = found.Count
            };
        }

        public IEnumerable<ExchangeDistributionListDto> GetExchangeListsByAdministrator(GetExchangeDistributionListByAdministratorDto administratorDto)
        {
            // Filters only the page returned for the search built from administratorDto, not every
            // list. For each list on that page it fetches the administrators, which is one
            // Recipients call per list, and keeps the list when an administrator's alias or e-mail
            // equals the given value, ignoring case.
            return GetAllExchangeDistributionLists(new ExchangeDistributionListSearchDto(administratorDto)).List
                .Where(l => GetExchangeListAdministrators(l.DistributionListId).Any(a => string.Equals(a.Alias, administratorDto.Administrator, StringComparison.OrdinalIgnoreCase)
                                                                                       || string.Equals(a.Email, administratorDto.Administrator, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        public ExchangeDistributionListDto GetExchangeDistributionList(int distributionListId)
        {
            return Find(distributionListId);
        }

        public HttpResponseMessage DeleteExchangeDistributionList(int distributionListId)
        {
            return Delete(distributionListId);
        }

        public List<ExchangeRecipientDto> GetExchangeListAdministrators(int distributionListId)
        {
            return Recipients(distributionListId, Administrators);
        }

        public HttpResponseMessage AddExchangeListAdministrators(int distributionListId, ExchangeDistributionLisAdministratorsDto adminsDto)
        {
            return Change(distributionListId, Administrators, adminsDto.Data, true);
        }

        /// <summary>
        /// Takes off those of the administrators the list has.
        /// </summary>
        public HttpResponseMessage DeleteExchangeListAdministrators(int distributionListId, ExchangeDistributionLisAdministratorsDto adminsDto)
        {
            // Only aliases currently in ManagedBy are sent for removal; requested names the list
            // lacks are dropped, and matching ignores case.
            var held = GetExchangeListAdministrators(distributionListId).Select(a => a.Alias).ToList();
            return Change(distributionListId, Administrators, ExchangeRecipients.Named(adminsDto.Data).Where(a => held.Contains(a.Alias, StringComparer.OrdinalIgnoreCase)), false);
        }

        public List<ExchangeRecipientDto> GetExchangeListMembers(int distributionListId)
        {
            return Recipients(distributionListId, Members);
        }

        public HttpResponseMessage UpdateExchangeListMembers(int distributionListId, ExchangeDistributionListMembersDto membersDto, ExchangeDistributionListMembersDto removeMembers)
        {
            // A null membersDto means remove only: removeMembers' entries are taken off and
            // nothing is added.
            if (membersDto == null)
            {
                return Change(distributionListId, Members, removeMembers.Data, false);
            }
            // Otherwise the whole member set is replaced, and removeMembers is ignored. A null
            // Data becomes an empty array, so the list ends up with no members.
            var list = Find(distributionListId);
            var members = MailEnabled(list.OrganizationId, ExchangeRecipients.Named(membersDto.Data ?? new ExchangeRecipientDto[0]));
            // Members are sent by their SystemName as returned by MailEnabled for the list's
            // organization, replacing the server's member list in one Set call.
            ManagedServers.Run(ManagedServers.Exchange, "Set-" + Kind, new { Identity = list.Alias, Members = members.Select(m => m.SystemName).ToList() });
            return Done();
        }

        public HttpResponseMessage AddExchangeListMember(int distributionListId, ExchangeRecipientDto member)
        {
            return Change(distributionListId, Members, new[] { member }, true);
        }

        public bool IsUserDistributionListMember(int distributionListId, string emailAddress)
        {
            // Fetches the full member list on each call and compares e-mails ignoring case.
            return GetExchangeListMembers(distributionListId).Any(m => string.Equals(m.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
        }

        public ExchangeDistributionListAdvancePropertiesDto GetListProperties(int distributionListId)
        {
            return Properties<ExchangeDistributionListAdvancePropertiesDto>(distributionListId);
        }

        public ExchangeDistributionListAdvancePropertiesDto UpdateListSettings(int distributionListId, ExchangeDistributionListAdvancePropertiesDto input)
        {
            return SetProperties(distributionListId, input);
        }

        public List<string> CheckBulkDistributionListFeasibility(int organizationId, ExchangeBulkDistributionListDto inputDto)
        {
            var organization = DataStore.Find<OrganizationDto>(organizationId);
            // Null (not an empty list) signals a missing or non-Exchange organization; an empty
            // list means every row passed.
            if (organization == null || !organization.IsExchange)
            {
                return null;
            }
            var problems = new List<string>();
            // Each row is checked on its own, so one bad row does not stop the rest. Only
            // SystemLevelException is collected; any other exception ends the whole check.
            foreach (var row in inputDto.Emails)
            {
                try
                {
                    var list = ToList(row, organizationId);
                    Prepare(list);
                    // Same alias/address conflict that makes Create return false during the
                    // import.
                    if (Taken(list))
                    {
                        throw new SystemLevelException("The alias or address of " + list.PrimarySmtpAddress + " is taken.", null);
                    }
                    CheckRecipients(row, organizationId);
                }
                catch (SystemLevelException e)
                {
                    problems.Add(row.DisplayName + ": " + e.Message);
                }
            }
            return problems;
        }

        /// <summary>
        /// Makes the lists in order with their administrators and members, up to the first that
        /// fails (a row whose recipients are unknown is not made); the outcome names that row, or
        /// the first one when all were made.
        /// </summary>
        public ExchangeImportOutcomeDto ExchangeBulkDistributionImport(List<ExchangeBulkDistributionDto> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                try
                {
                    // Each row uses its own OrganizationId here, whereas the feasibility check
                    // applies one organization to every row.
                    var list = ToList(items[i], items[i].OrganizationId);
                    // Recipients are checked before Create, so a row that fails here leaves no
                    // list behind; rows created earlier stay.
                    CheckRecipients(items[i], list.OrganizationId);
                    if (!Create(list))
                    {
                        // Key is the zero-based row index, e.g. a clash on the third row gives Key
                        // 2 with status 409.
                        return Outcome(i, HttpStatusCode.Conflict, "The alias or address of " + list.PrimarySmtpAddress + " is taken.");
                    }
                    // The id is read from the same object passed to Create. The results of both
                    // Change calls are not checked.
                    Change(list.DistributionListId, Administrators, Recipients(items[i].ManagingOperators), true);
                    Change(list.DistributionListId, Members, Recipients(items[i].Members), true);
                }
                catch (SystemLevelException e)
                {
                    // E.g. an unknown member on row index 1 gives Key 1, status 417 and the
                    // exception's message.
                    return Outcome(i, HttpStatusCode.ExpectationFailed, e.Message);
                }
            }
            // Success always reports Key 0, e.g. three rows give status 200 and "3 lists created."
            return Outcome(0, HttpStatusCode.OK, items.Count + " lists created.");
        }

        private static ExchangeDistributionListDto ToList(ExchangeBulkDistributionDto row, int organizationId)
        {
            // The row's Email becomes the PrimarySmtpAddress; the organization comes from the
            // caller, not the row.
            return new ExchangeDistributionListDto { OrganizationId = organizationId, DisplayName = row.DisplayName, Alias = row.Alias, PrimarySmtpAddress = row.Email };
        }

        private static void CheckRecipients(ExchangeBulkDistributionDto row, int organizationId)
        {
            // Administrators and members are checked together in one call; the returned recipients
            // are discarded.
            MailEnabled(organizationId, Recipients(row.ManagingOperators).Concat(Recipients(row.Members)));
        }

        private static IEnumerable<ExchangeRecipientDto> Recipients(IEnumerable<string> aliases)
        {
            // A null alias list yields an empty sequence; only Alias is set on each recipient.
            return (aliases ?? new string[0]).Select(a => new ExchangeRecipientDto { Alias = a });
        }

        private static ExchangeImportOutcomeDto Outcome(int key, HttpStatusCode status, string message)
        {
            return new ExchangeImportOutcomeDto { Key = key, Value = new ExchangeRequestOutcomeDto { Status = (int)status, Message = message } };
        }
    }
}

/*
 * Shared base for the distribution list and dynamic distribution list transactions. Almost every
 * operation first loads the list record from the data store by id with Find, which throws NotFound
 * when the record is absent. It then runs an Exchange command whose name joins a verb (New-,
 * Remove-, Get-, Set-) to the kind the subclass passed in, and it names the list by its alias.
 * Create runs Prepare, then Taken, then the server command, and inserts into the store only after
 * all three. Sender restrictions and delegations go through Recipients and Change. Address
 * operations read the server's addresses back after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Exchange;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// A kind of list (T in the store, the kind of its commands on the Exchange server), known on
    /// the server by its alias: what distribution and dynamic distribution lists share.
    /// </summary>
    public abstract class ExchangeListTransaction<T> where T : ExchangeDistributionListDto
    {
        /// <summary>
        /// Used in place of the list's own kind when the property is SendAs, because send-as is
        /// read and changed as a permission rather than as a property of the list.
        /// </summary>
        private const string SendAsKind = "ADPermission";
        /// <summary>
        /// Noun the subclass supplies for every command built below; a kind of DistributionGroup,
        /// for example, gives New-DistributionGroup, Remove-DistributionGroup,
        /// Get-DistributionGroup and Set-DistributionGroup.
        /// </summary>
        private readonly string _kind;

        protected ExchangeListTransaction(string kind)
        {
            _kind = kind;
        }

        protected string Kind
        {
            get { return _kind; }
        }

        /// <summary>
        /// Throws NotFound instead of returning null, so callers can read Alias off the result
        /// directly.
        /// </summary>
        protected static T Find(int distributionListId)
        {
            var list = DataStore.Find<T>(distributionListId);
            if (list == null)
            {
                throw new SystemLevelException("Distribution list not found.", ErrorCodes.NotFound);
            }
            return list;
        }

        protected static HttpResponseMessage Done()
        {
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Gives the list its organization, its alias (by default the address's local part, else
        /// the display name's letters and digits) and its address (by default alias@ the
        /// organization's domain), which must be of the organization's domains.
        /// </summary>
        protected static void Prepare(ExchangeDistributionListDto list)
        {
            // An OrganizationId of 0 means unset, so the organization is first looked up by
            // OrganizationName and its id is then passed to FindWithExchange; a non-zero id skips
            // the name lookup.
            var organization = Organizations.FindWithExchange(list.OrganizationId == 0 ? Organizations.FindByName(list.OrganizationName).Id : list.OrganizationId, null);
            list.OrganizationId = organization.Id;
            list.OrganizationName = organization.SystemName;
            // Worked cases: alias given stays as is; no alias but an address whose local part is
            // Sales gives Sales; neither alias nor address, with display name "Sales Team 2",
            // gives SalesTeam2; a null display name gives an empty alias.
            list.Alias = !string.IsNullOrWhiteSpace(list.Alias) ? list.Alias
                : !string.IsNullOrWhiteSpace(list.PrimarySmtpAddress) ? list.PrimarySmtpAddress.Split('@')[0]
                : new string((list.DisplayName ?? "").Where(char.IsLetterOrDigit).ToArray());
            // A derived address is lower-cased, so alias SalesTeam2 becomes salesteam2@ plus the
            // organization's SystemDomain; an address the caller supplied is kept as given,
            // including its case.
            list.PrimarySmtpAddress = string.IsNullOrWhiteSpace(list.PrimarySmtpAddress) ? list.Alias.ToLowerInvariant() + "@" + organization.SystemDomain : list.PrimarySmtpAddress;
            // Runs last so it checks the final address, whether the caller gave it or it was
            // derived above.
            ExchangeRecipients.CheckDomain(organization, list.PrimarySmtpAddress);
        }

        /// <summary>
        /// Makes the list on the Exchange server and in the store; false when its alias or
        /// address is taken.
        /// </summary>
        protected bool Create(T list)
        {
            // Prepare has to come first, because Taken compares the alias and address that Prepare
            // fills in.
            Prepare(list);
            if (Taken(list))
            {
                return false;
            }
            // The alias is sent both as Identity and as Alias, and EmailAddresses holds only the
            // primary address.
            ManagedServers.Run(ManagedServers.Exchange, "New-" + Kind, new
            {
                Identity = list.Alias,
                Organization = list.OrganizationName,
                list.Alias,
                list.DisplayName,
                list.PrimarySmtpAddress,
                EmailAddresses = new List<string> { list.PrimarySmtpAddress }
            });
            // The stored record keeps the organization, alias and address that Prepare set.
            DataStore.Insert(list);
            return true;
        }

        protected static bool Taken(ExchangeDistributionListDto list)
        {
            // Aliases are compared case-insensitively, so Sales and sales collide.
            Func<ExchangeDistributionListDto, bool> named = l => string.Equals(l.Alias, list.Alias, StringComparison.OrdinalIgnoreCase);
            // The check covers directory account names and both list kinds whatever T is, so an
            // alias is unique across accounts, distribution lists and dynamic lists; the address
            // is also checked on the Exchange server.
            return DataStore.Find<ActiveDirectoryObjectDto>(o => string.Equals(o.SystemName, list.Alias, StringComparison.OrdinalIgnoreCase)) != null
                   || DataStore.Find<ExchangeDistributionListDto>(named) != null || DataStore.Find<ExchangeDynamicListDto>(named) != null
                   || ExchangeRecipients.InUse(ManagedServers.Exchange, list.PrimarySmtpAddress);
        }

        protected HttpResponseMessage Delete(int distributionListId)
        {
            // Find throws before the server call when the record is missing, so neither the server
            // nor the store is touched; the server removal runs before the store deletion.
            ManagedServers.Run(ManagedServers.Exchange, "Remove-" + Kind, new { Identity = Find(distributionListId).Alias });
            DataStore.Delete<T>(distributionListId);
            return Done();
        }

        protected TProperties Properties<TProperties>(int distributionListId)
        {
            // TProperties is whatever shape the caller wants the Get- result read into.
            return ExchangeRecipients.Read<TProperties>(ManagedServers.Exchange, "Get-" + Kind, Find(distributionListId).Alias);
        }

        protected TProperties SetProperties<TProperties>(int distributionListId, TProperties input)
        {
            ExchangeRecipients.Write(ManagedServers.Exchange, "Set-" + Kind, Find(distributionListId).Alias, input);
            // Returns the input as sent, not values read back from the server.
            return input;
        }

        /// <summary>
        /// The recipients of the list's property; the send-as holders are those of its ADPermission.
        /// </summary>
        protected List<ExchangeRecipientDto> Recipients(int distributionListId, string property)
        {
            var list = Find(distributionListId);
            // For example, property SendAs is read under ADPermission, while GrantSendOnBehalfTo
            // is read under the list's own kind.
            return ExchangeRecipients.List<ExchangeRecipientDto>(list.OrganizationId, ManagedServers.Exchange, property == "SendAs" ? SendAsKind : Kind, list.Alias, property);
        }

        protected HttpResponseMessage Change(int distributionListId, string property, IEnumerable<ExchangeRecipientDto> recipients, bool add)
        {
            var list = Find(distributionListId);
            var named = ExchangeRecipients.Named(recipients);
            // Only additions check the recipients with MailEnabled, which throws on the first
            // recipient without an address; removals skip the check, and the returned objects are
            // not used here.
            if (add)
            {
                MailEnabled(list.OrganizationId, named);
            }
            ExchangeRecipients.Change(list.OrganizationId, ManagedServers.Exchange, property == "SendAs" ? SendAsKind : Kind, list.Alias, property, named, add);
            return Done();
        }

        /// <summary>
        /// The organization's objects the recipients name, each of which must have an address (a
        /// mailbox, or a contact or group with mail).
        /// </summary>
        protected static List<ActiveDirectoryObjectDto> MailEnabled(int organizationId, IEnumerable<ExchangeRecipientDto> recipients)
        {
            var found = ExchangeRecipients.Resolve(organizationId, recipients, null);
            // Only the first object without an email is reported, even when several lack one.
            var unmailed = found.FirstOrDefault(o => ExchangeRecipients.ToRecipient<ExchangeRecipientDto>(o).Email == null);
            if (unmailed != null)
            {
                throw new SystemLevelException("'" + unmailed.SystemName + "' is not a recipient.", ErrorCodes.InvalidData);
            }
            return found;
        }


        public ExchangeMailboxEmailAddressResultDto GetListEmailAddresses(int distributionListId)
        {
            return ExchangeRecipients.Addresses(ManagedServers.Exchange, Kind, Find(distributionListId).Alias);
        }

        public ExchangeMailboxEmailAddressResultDto AddRecipientEmailAddress(int distributionListId, AddRecipientEmailAddressDto input)
        {
            var list = Find(distributionListId);
            // The organization is passed along with the new addresses; the store's
            // PrimarySmtpAddress is not touched.
            ExchangeRecipients.AddAddresses(Organizations.Find(list.OrganizationId, null), ManagedServers.Exchange, Kind, list.Alias, input.EmailAddresses);
            return GetListEmailAddresses(distributionListId);
        }

        public ExchangeMailboxEmailAddressResultDto DeleteRecipientEmailAddress(int distributionListId, DeleteRecipientEmailAddressDto input)
        {
            ExchangeRecipients.DeleteAddresses(ManagedServers.Exchange, Kind, Find(distributionListId).Alias, input.EmailAddresses);
            return GetListEmailAddresses(distributionListId);
        }

        public ExchangeMailboxEmailAddressResultDto SetRecipientPrimaryEmailAddress(int distributionListId, SetRecipientPrimaryEmailAddressDto input)
        {
            var list = Find(distributionListId);
            // After the primary is set, the server's primary is read back and stored, so the
            // record follows the server rather than the input's spelling.
            ExchangeRecipients.SetPrimary(ManagedServers.Exchange, Kind, list.Alias, input.EmailAddress);
            list.PrimarySmtpAddress = ExchangeRecipients.Addresses(ManagedServers.Exchange, Kind, list.Alias).PrimarySmtpAddress;
            DataStore.Update(list);
            // Re-reads the addresses a second time so the caller sees the server's current set.
            return GetListEmailAddresses(distributionListId);
        }

        /// <summary>
        /// Each Get/Update/Delete trio below names the same Exchange property string; the reads and
        /// the changes must use identical strings.
        /// </summary>
        public List<ExchangeRecipientDto> GetListAcceptedSenders(int distributionListId)
        {
            return Recipients(distributionListId, "AcceptMessagesOnlyFrom");
        }

        public HttpResponseMessage UpdateListAcceptedSenders(int distributionListId, ExchangeRecipientListDto input)
        {
            // Update adds the given senders to the existing set (add true) rather than replacing
            // it; the matching Delete removes them.
            return Change(distributionListId, "AcceptMessagesOnlyFrom", input.Data, true);
        }

        public HttpResponseMessage DeleteListAcceptedSenders(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "AcceptMessagesOnlyFrom", input.Data, false);
        }

        public List<ExchangeRecipientDto> GetListRejectedSenders(int distributionListId)
        {
            return Recipients(distributionListId, "RejectMessagesFrom");
        }

        public HttpResponseMessage UpdateListRejectedSenders(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "RejectMessagesFrom", input.Data, true);
        }

        public HttpResponseMessage DeleteListRejectedSenders(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "RejectMessagesFrom", input.Data, false);
        }

        public List<ExchangeRecipientDto> GetListSendOnBehalfUsers(int distributionListId)
        {
            return Recipients(distributionListId, "GrantSendOnBehalfTo");
        }

        public HttpResponseMessage UpdateListGrantSendOnbehalf(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "GrantSendOnBehalfTo", input.Data, true);
        }

        public HttpResponseMessage DeleteListGrantSendOnBehalf(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "GrantSendOnBehalfTo", input.Data, false);
        }

        public List<ExchangeRecipientDto> GetListGrantSendAs(int distributionListId)
        {
            return Recipients(distributionListId, "SendAs");
        }

        public HttpResponseMessage UpdateListGrantSendAs(int distributionListId, ExchangeRecipientListDto input)
        {
            // SendAs changes go to the ADPermission kind through Change, not to the list's kind.
            return Change(distributionListId, "SendAs", input.Data, true);
        }

        public HttpResponseMessage DeleteListGrantSendAs(int distributionListId, ExchangeRecipientListDto input)
        {
            return Change(distributionListId, "SendAs", input.Data, false);
        }
    }
}

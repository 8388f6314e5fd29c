/*
 * Manages mail domains, mailboxes, aliases and distribution lists by pairing commands sent through
 * Run to the mail server with records in DataStore. Domains and mailboxes have panel records, but
 * aliases and lists exist only on the server and are read back from it every time. Adding or
 * importing a domain goes through Prepare, which fills in the customer and server and returns the
 * server's domain names. New addresses go through Free, which compares them against every address
 * Held returns. Deletes cascade from a domain to its mailboxes and lists, and the server command
 * always runs before the panel write, so a command that throws leaves the panel record as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.MailDomain;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Mail domains of customers on the mail server, and the domains' mailboxes (by address, with
    /// their aliases) and lists (by address) there.
    /// </summary>
    public class MailDomainTransaction : IMailDomainTransaction, IWebsitesTransaction, IDnsTransaction, IApplicationsTransaction
    {
        /// <summary>
        /// Every command goes to ManagedServers.MailServer. The result is a list of dictionaries
        /// that callers read by key, such as Identity, and count.
        /// </summary>
        private static List<Dictionary<string, object>> Run(string command, object parameters)
        {
            return ManagedServers.Run(ManagedServers.MailServer, command, parameters);
        }

        private static GridResultsDto<T> Page<T>(List<T> found, MailSearchDto searchDto)
        {
            // Sorting happens before paging, and TotalCount is the size of the whole match, not of
            // the page. For example, 45 matches give TotalCount 45 whichever PageNo is asked for.
            return new GridResultsDto<T> { Items = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Page(searchDto.PageNo, searchDto.PageSize), TotalCount = found.Count };
        }

        public GridResultsDto<MailDomainDto> ListAllMailDomains(MailDomainSearchDto searchDto)
        {
            // A CustomerId of 0 lists every customer's domains.
            return Page(DataStore.Where<MailDomainDto>(d => (searchDto.CustomerId == 0 || d.CustomerId == searchDto.CustomerId) && d.MailDomainName.Matches(searchDto.SearchTerm)), searchDto);
        }

        public MailDomainDto AddMailDomain(MailDomainDto input, int customerId)
        {
            // Prepare throws first if the panel already has the domain. This check then refuses a
            // name the server already holds and points the caller to import instead. The name
            // compared is the lowercased one Prepare set.
            if (Prepare(input, customerId).Contains(input.MailDomainName))
            {
                throw new SystemLevelException("The mail server has the domain already; import it.", ErrorCodes.AlreadyExist);
            }
            // The server command runs before the insert, so a command that throws leaves no panel
            // record.
            Run("New-MailDomain", new { Identity = input.MailDomainName });
            return DataStore.Insert(input);
        }

        /// <summary>
        /// Takes a domain the mail server has into the panel, with its mailboxes.
        /// </summary>
        public MailDomainDto ImportMailDomain(ImportMailDomainDto input, int customerId)
        {
            // The reverse of the add check: the server must already have the domain.
            if (!Prepare(input, customerId).Contains(input.MailDomainName))
            {
                throw new SystemLevelException("The mail server has no domain " + input.MailDomainName + ".", ErrorCodes.NotFound);
            }
            // Built from the input after Prepare has filled CustomerId and ServerId.
            var domain = DataStore.Insert(new MailDomainDto { MailDomainName = input.MailDomainName, CustomerId = input.CustomerId, ServerId = input.ServerId });
            foreach (var found in Run("Get-Mailbox", new { Domain = domain.MailDomainName }))
            {
                // Copies the server mailbox's keys into the DTO by property name, and the lines
                // below then overwrite the fields the panel sets itself.
                var mailbox = JObject.FromObject(found).ToObject<MailBoxDto>();
                mailbox.MailDomainId = domain.Id;
                mailbox.EmailAddress = Convert.ToString(found["Identity"]);
                mailbox.MailBoxName = mailbox.EmailAddress.Split('@')[0];
                // Cleared so the record is stored without a password.
                mailbox.Password = null;
                DataStore.Insert(mailbox);
            }
            return domain;
        }

        /// <summary>
        /// Completes the domain with the caller's customer and the mail server; the customer must
        /// exist, the server hold the mail server role, and the panel not have the domain. Returns
        /// the domains the server has.
        /// </summary>
        private static List<string> Prepare(MailDomainDto input, int customerId)
        {
            // Lowercased here, so both the panel duplicate check below and the callers' comparison
            // with the server list use the lowercased name.
            input.MailDomainName = input.MailDomainName.ToLowerInvariant();
            // A CustomerId of 0 falls back to the caller's customerId. In either case, Customer
            // requires a user with that customer id to exist.
            input.CustomerId = Customer(input.CustomerId == 0 ? customerId : input.CustomerId);
            // A ServerId of 0 picks the server of the mail server role; any other id must name a
            // server whose role is the mail server.
            input.ServerId = input.ServerId == 0 ? ManagedServers.ServerOf(ManagedServers.MailServer).Id : MailServer(input.ServerId).Id;
            if (DataStore.Find<MailDomainDto>(d => d.MailDomainName == input.MailDomainName) != null)
            {
                throw new SystemLevelException("The mail domain exists already.", ErrorCodes.AlreadyExist);
            }
            // Returns each server domain's Identity as a string for the callers' Contains checks.
            return Run("Get-MailDomain", new { }).Select(d => Convert.ToString(d["Identity"])).ToList();
        }

        private static int Customer(int customerId)
        {
            // Looks up any user with that customer id and, once Found accepts the result, returns
            // its CustomerId, which equals the id passed in.
            return QueryExtensions.Found(DataStore.Find<UserDto>(u => u.CustomerId == customerId), "Customer").CustomerId;
        }

        private static Server MailServer(int serverId)
        {
            var server = QueryExtensions.Found(DataStore.Find<Server>(serverId), "Server");
            // The role is decided from the server's name through ManagedServers.RoleOf; a server
            // of any other role throws NotFound.
            if (ManagedServers.RoleOf(server.Name) != ManagedServers.MailServer)
            {
                throw new SystemLevelException("The server is no mail server.", ErrorCodes.NotFound);
            }
            return server;
        }

        public MailDomainDto GetMailDomainDetail(int mailDomainId)
        {
            return QueryExtensions.Found(DataStore.Find<MailDomainDto>(mailDomainId), "Mail domain");
        }

        /// <summary>
        /// Deletes the domain with its mailboxes and lists.
        /// </summary>
        public StatusDto DeleteMailDomain(int mailDomainId)
        {
            // Fetched first so an unknown id stops the call before anything is deleted.
            var domain = GetMailDomainDetail(mailDomainId);
            // Each mailbox goes through DeleteMailBox, which removes it on the server and then
            // deletes its record.
            foreach (var mailbox in DataStore.Where<MailBoxDto>(m => m.MailDomainId == mailDomainId))
            {
                DeleteMailBox(mailDomainId, mailbox.Id);
            }
            // Lists are read from the server because the panel keeps no list records.
            foreach (var list in ListAllDistributionList(mailDomainId))
            {
                DeleteDistributionList(mailDomainId, list.DistributionListName);
            }
            // The domain is removed only after its mailboxes and lists.
            Run("Remove-MailDomain", new { Identity = domain.MailDomainName });
            DataStore.Delete<MailDomainDto>(mailDomainId);
            return new StatusDto { IsSuccess = true, Message = "Mail domain deleted." };
        }

        /// <summary>
        /// The domains the mail server has, with the panel's record of each it knows.
        /// </summary>
        public List<MailDomainDto> SystemMailDomainsList(int serverId)
        {
            // Called only for its checks; Run still sends the commands to
            // ManagedServers.MailServer.
            MailServer(serverId);
            // A domain the panel does not know comes back as an unsaved DTO with only its name and
            // the given serverId set.
            return Run("Get-MailDomain", new { }).Select(d => Convert.ToString(d["Identity"]))
                .Select(n => DataStore.Find<MailDomainDto>(d => d.MailDomainName == n) ?? new MailDomainDto { MailDomainName = n, ServerId = serverId })
                .ToList();
        }

        public MailDomainDto TransferMailDomain(int mailDomainId, TransferMailDomainDto input)
        {
            var domain = GetMailDomainDetail(mailDomainId);
            // Only the panel's customer changes; no server command is sent.
            domain.CustomerId = Customer(input.CustomerId);
            DataStore.Update(domain);
            return domain;
        }

        /// <summary>
        /// The server and what it holds: all its domains, and its mailboxes and lists (of the
        /// domain when one is named).
        /// </summary>
        public MailServerInfoDto GetMailServerInfo(int serverId, InputMailServerSettingsDto inputDto)
        {
            var server = MailServer(serverId);
            var filter = new Dictionary<string, object>();
            // With no domain name the filter stays empty, so the mailbox and list counts cover the
            // whole server. The domain count always covers the whole server.
            if (inputDto != null && !string.IsNullOrEmpty(inputDto.MailDomainName))
            {
                filter["Domain"] = inputDto.MailDomainName;
            }
            return new MailServerInfoDto
            {
                ServerId = server.Id,
                Name = server.Name,
                HostName = server.HostName,
                MailDomainCount = Run("Get-MailDomain", new { }).Count,
                MailboxCount = Run("Get-Mailbox", filter).Count,
                DistributionListCount = Run("Get-DistributionList", filter).Count
            };
        }

        public GridResultsDto<MailBoxDto> ListAllMailBoxes(int mailDomainId, MailBoxSearchDto searchDto)
        {
            GetMailDomainDetail(mailDomainId);
            // The domain lookup runs first. A mailbox matches on either its address or its display
            // name.
            return Page(DataStore.Where<MailBoxDto>(m => m.MailDomainId == mailDomainId && (m.EmailAddress.Matches(searchDto.SearchTerm) || m.DisplayName.Matches(searchDto.SearchTerm))), searchDto);
        }

        public MailBoxDto AddMailBox(int mailDomainId, MailBoxDto input)
        {
            var domain = GetMailDomainDetail(mailDomainId);
            input.MailDomainId = domain.Id;
            input.EmailAddress = (input.MailBoxName + "@" + domain.MailDomainName).ToLowerInvariant();
            // Refuses an address already used on the server as a mailbox, alias or list, compared
            // ignoring case.
            Free(input.EmailAddress);
            Run("New-Mailbox", new { Identity = input.EmailAddress, Domain = domain.MailDomainName, input.MailBoxName, input.EmailAddress, input.DisplayName, input.QuotaMB, input.Password });
            // The password is sent only to the server; the panel record is stored without it.
            input.Password = null;
            return DataStore.Insert(input);
        }

        public MailBoxDto GetMailBoxDetail(int mailDomainId, int mailBoxId)
        {
            // The mailbox must belong to the given domain, so a valid mailbox id under another
            // domain is not found.
            return QueryExtensions.Found(DataStore.Find<MailBoxDto>(m => m.Id == mailBoxId && m.MailDomainId == mailDomainId), "Mailbox");
        }

        /// <summary>
        /// Sets the name and quota, and the password when one is given.
        /// </summary>
        public MailBoxDto UpdateMailBox(int mailDomainId, int mailBoxId, UpdateMailBoxDto input)
        {
            var mailbox = GetMailBoxDetail(mailDomainId, mailBoxId);
            // A null password leaves Password out of the parameters, so none is sent; an empty
            // string is not null and is sent.
            Run("Set-Mailbox", input.Password == null
                ? (object)new { Identity = mailbox.EmailAddress, input.DisplayName, input.QuotaMB }
                : new { Identity = mailbox.EmailAddress, input.DisplayName, input.QuotaMB, input.Password });
            // The panel record changes only after the server command returns.
            mailbox.DisplayName = input.DisplayName;
            mailbox.QuotaMB = input.QuotaMB;
            DataStore.Update(mailbox);
            return mailbox;
        }

        public StatusDto DeleteMailBox(int mailDomainId, int mailBoxId)
        {
            // The lookup runs while the argument is built, so an unknown mailbox stops the call
            // before the server command.
            Run("Remove-Mailbox", new { Identity = GetMailBoxDetail(mailDomainId, mailBoxId).EmailAddress });
            DataStore.Delete<MailBoxDto>(mailBoxId);
            return new StatusDto { IsSuccess = true, Message = "Mailbox deleted." };
        }

        private static List<string> Aliases(Dictionary<string, object> mailbox)
        {
            var aliases = JObject.FromObject(mailbox)["Aliases"];
            // A missing or null Aliases value gives an empty list, so callers can always append to
            // or remove from the result.
            return aliases == null || aliases.Type == JTokenType.Null ? new List<string>() : aliases.ToObject<List<string>>();
        }

        private static List<string> Aliases(MailBoxDto mailbox)
        {
            // Asks the server for this one mailbox and takes the first result; an empty result
            // throws on the index.
            return Aliases(Run("Get-Mailbox", new { Identity = mailbox.EmailAddress })[0]);
        }

        /// <summary>
        /// Every address of the mail server: of its mailboxes, their aliases and its lists.
        /// </summary>
        private static IEnumerable<string> Held()
        {
            // Gathers every mailbox's aliases and Identity, then every list's Identity, across all
            // domains on the server; nothing here is read from the panel.
            return Run("Get-Mailbox", new { }).SelectMany(m => Aliases(m).Concat(new[] { Convert.ToString(m["Identity"]) }))
                .Concat(Run("Get-DistributionList", new { }).Select(l => Convert.ToString(l["Identity"])));
        }

        private static void Free(string address)
        {
            if (Held().Contains(address, StringComparer.OrdinalIgnoreCase))
            {
                throw new SystemLevelException("The address " + address + " is in use.", ErrorCodes.AlreadyExist);
            }
        }

        public GridResultsDto<MailboxAliasDto> ListAllEmailAddresses(int mailDomainId, int mailBoxId, MailboxAliasSearchDto searchDto)
        {
            // Aliases are read live from the server, filtered by the search term and then paged
            // like the panel's lists.
            return Page(Aliases(GetMailBoxDetail(mailDomainId, mailBoxId)).Where(a => a.Matches(searchDto.SearchTerm)).Select(a => new MailboxAliasDto { EmailAddress = a }).ToList(), searchDto);
        }

        /// <summary>
        /// An alias is a free address of the mailbox's domain.
        /// </summary>
        public MailboxAliasDto AddEmailAddress(int mailDomainId, int mailBoxId, MailboxAliasDto input)
        {
            var mailbox = GetMailBoxDetail(mailDomainId, mailBoxId);
            var address = input.EmailAddress.ToLowerInvariant();
            if (!address.EndsWith("@" + GetMailDomainDetail(mailDomainId).MailDomainName))
            {
                throw new SystemLevelException("The alias is not of the mailbox's domain.", ErrorCodes.InvalidData);
            }
            Free(address);
            // The server receives the whole alias list, so the new alias is appended to the
            // current ones rather than sent alone.
            Run("Set-Mailbox", new { Identity = mailbox.EmailAddress, Aliases = Aliases(mailbox).Concat(new[] { address }).ToList() });
            return new MailboxAliasDto { EmailAddress = address };
        }

        public StatusDto DeleteEmailAddress(int mailDomainId, int mailBoxId, string emailAddress)
        {
            var mailbox = GetMailBoxDetail(mailDomainId, mailBoxId);
            var aliases = Aliases(mailbox);
            // Removes every alias that equals the given one ignoring case; if none was removed,
            // the call throws NotFound.
            if (aliases.RemoveAll(a => string.Equals(a, emailAddress, StringComparison.OrdinalIgnoreCase)) == 0)
            {
                throw new SystemLevelException("The mailbox has no alias " + emailAddress + ".", ErrorCodes.NotFound);
            }
            // Sends back the whole remaining list as the mailbox's aliases.
            Run("Set-Mailbox", new { Identity = mailbox.EmailAddress, Aliases = aliases });
            return new StatusDto { IsSuccess = true, Message = "Alias deleted." };
        }

        public List<DistributionListDto> ListAllDistributionList(int mailDomainId)
        {
            // Lists come only from the server, filtered by domain, and are copied into DTOs by key
            // name.
            return Run("Get-DistributionList", new { Domain = GetMailDomainDetail(mailDomainId).MailDomainName })
                .Select(l => JObject.FromObject(l).ToObject<DistributionListDto>()).ToList();
        }

        private static string ListAddress(MailDomainDto domain, string listName)
        {
            // Same form as mailbox addresses: name@domain, lowercased.
            return (listName + "@" + domain.MailDomainName).ToLowerInvariant();
        }

        /// <summary>
        /// Members are addresses the mail server holds.
        /// </summary>
        private static List<string> Members(DistributionListDto input)
        {
            // No members gives an empty list, which passes the check.
            var members = input.Members ?? new List<string>();
            // Held is read once into a list, so checking each member does not query the server
            // again.
            var held = Held().ToList();
            // The first member the server does not hold, compared ignoring case, fails the whole
            // call.
            var unknown = members.FirstOrDefault(m => !held.Contains(m, StringComparer.OrdinalIgnoreCase));
            if (unknown != null)
            {
                throw new SystemLevelException("The mail server has no address " + unknown + ".", ErrorCodes.InvalidData);
            }
            return members;
        }

        public DistributionListDto AddDistributionList(int mailDomainId, DistributionListDto input)
        {
            var domain = GetMailDomainDetail(mailDomainId);
            var address = ListAddress(domain, input.DistributionListName);
            // Free runs before Members is built, so a taken list address is reported before any
            // unknown member.
            Free(address);
            Run("New-DistributionList", new { Identity = address, Domain = domain.MailDomainName, input.DistributionListName, input.Description, Members = Members(input) });
            // Read back from the server so the result shows what the server stored.
            return GetDistributionListDetail(mailDomainId, input.DistributionListName);
        }

        public DistributionListDto GetDistributionListDetail(int mailDomainId, string listName)
        {
            return QueryExtensions.Found(ListAllDistributionList(mailDomainId).FirstOrDefault(l => string.Equals(l.DistributionListName, listName, StringComparison.OrdinalIgnoreCase)), "Distribution list");
        }

        private string ListIdentity(int mailDomainId, string listName)
        {
            // Throws when the server has no such list; otherwise the identity is rebuilt from the
            // domain and list name.
            GetDistributionListDetail(mailDomainId, listName);
            return ListAddress(GetMailDomainDetail(mailDomainId), listName);
        }

        public DistributionListDto UpdateDistributionList(int mailDomainId, string listName, DistributionListDto input)
        {
            // Identity is evaluated before Members, so an unknown list is reported before any
            // unknown member, and both are checked before the command runs.
            Run("Set-DistributionList", new { Identity = ListIdentity(mailDomainId, listName), input.Description, Members = Members(input) });
            return GetDistributionListDetail(mailDomainId, listName);
        }

        public StatusDto DeleteDistributionList(int mailDomainId, string listName)
        {
            // ListIdentity throws for an unknown list before the remove command is sent.
            Run("Remove-DistributionList", new { Identity = ListIdentity(mailDomainId, listName) });
            return new StatusDto { IsSuccess = true, Message = "Distribution list deleted." };
        }
    }
}

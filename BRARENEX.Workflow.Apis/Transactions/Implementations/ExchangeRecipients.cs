using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.ActiveDirectory;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Organization;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// What every kind of Exchange recipient (mailbox, resource mailbox, list) has: settings
    /// named as the server names them, recipient lists and permissions, and email addresses. A
    /// recipient is known on its server by its identity, and by the kind of its commands.
    /// </summary>
    internal static class ExchangeRecipients
    {
        private static readonly string[] Kinds = { "Mailbox", "DistributionGroup", "DynamicDistributionGroup", "MailPublicFolder" };

        /// <summary>
        /// The object the server keeps for the identity, read as T.
        /// </summary>
        public static T Read<T>(string role, string command, string identity)
        {
            return JObject.FromObject(ManagedServers.Run(role, command, new { Identity = identity })[0]).ToObject<T>();
        }

        /// <summary>
        /// Sends the values' properties, but the panel's MailboxId, for the identity.
        /// </summary>
        public static void Write(string role, string command, string identity, object values)
        {
            var parameters = JObject.FromObject(values).ToObject<Dictionary<string, object>>();
            parameters.Remove("MailboxId");
            parameters["Identity"] = identity;
            ManagedServers.Run(role, command, parameters);
        }

        /// <summary>
        /// The organization's objects (of the type when one is given) that the recipients name by
        /// their aliases; an unknown one is invalid input.
        /// </summary>
        public static List<ActiveDirectoryObjectDto> Resolve(int organizationId, IEnumerable<ExchangeRecipientDto> recipients, string objectType)
        {
            var found = new List<ActiveDirectoryObjectDto>();
            foreach (var recipient in recipients)
            {
                var item = DataStore.Find<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId
                                                                       && (objectType == null ? o.ObjectType != ActiveDirectoryObjectDto.OrganizationalUnit : o.ObjectType == objectType)
                                                                       && string.Equals(o.SystemName, recipient.Alias, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    throw new SystemLevelException("Recipient '" + recipient.Alias + "' not found.", ErrorCodes.InvalidData);
                }
                found.Add(item);
            }
            return found;
        }

        /// <summary>
        /// Recipients named by address are named by the alias of the mailbox that holds the address.
        /// </summary>
        public static IEnumerable<ExchangeRecipientDto> Named(IEnumerable<ExchangeRecipientDto> recipients)
        {
            var named = recipients.ToList();
            foreach (var recipient in named.Where(r => r.Alias != null && r.Alias.Contains("@")))
            {
                var mailbox = DataStore.Find<ExgMailboxDto>(m => string.Equals(m.PrimarySmtpAddress, recipient.Alias, StringComparison.OrdinalIgnoreCase));
                recipient.Alias = mailbox == null ? recipient.Alias : mailbox.Alias;
            }
            return named;
        }

        public static T ToRecipient<T>(ActiveDirectoryObjectDto item) where T : ExchangeRecipientDto, new()
        {
            var mailbox = DataStore.Find<ExgMailboxDto>(m => m.ObjectId == item.Id);
            return new T { Alias = item.SystemName, DisplayName = item.DisplayName, Email = mailbox == null ? item.Email : mailbox.PrimarySmtpAddress };
        }

        /// <summary>
        /// The recipients of the object's list property (aliases) on the server.
        /// </summary>
        public static List<T> List<T>(int organizationId, string role, string kind, string identity, string property) where T : ExchangeRecipientDto, new()
        {
            return Aliases(role, kind, identity, property)
                .Select(a => DataStore.Find<ActiveDirectoryObjectDto>(o => o.OrganizationId == organizationId && string.Equals(o.SystemName, a, StringComparison.OrdinalIgnoreCase)))
                .Select(o => o == null ? null : ToRecipient<T>(o))
                .Where(r => r != null).ToList();
        }

        /// <summary>
        /// Adds the recipients (of the type when one is given) to the object's list property or
        /// removes them; removing one the list does not hold is NotFound.
        /// </summary>
        public static void Change(int organizationId, string role, string kind, string identity, string property, IEnumerable<ExchangeRecipientDto> recipients, bool add, string objectType = null)
        {
            var aliases = Resolve(organizationId, recipients, objectType).Select(o => o.SystemName).ToList();
            var list = Aliases(role, kind, identity, property);
            if (!add && aliases.Any(a => !list.Contains(a, StringComparer.OrdinalIgnoreCase)))
            {
                throw new SystemLevelException("The recipient is not in the list.", ErrorCodes.NotFound);
            }
            list = add ? list.Union(aliases, StringComparer.OrdinalIgnoreCase).ToList() : list.Where(a => !aliases.Contains(a, StringComparer.OrdinalIgnoreCase)).ToList();
            ManagedServers.Run(role, "Set-" + kind, new Dictionary<string, object> { { "Identity", identity }, { property, list } });
        }

        private static List<string> Aliases(string role, string kind, string identity, string property)
        {
            var list = JObject.FromObject(ManagedServers.Run(role, "Get-" + kind, new { Identity = identity })[0])[property];
            return list == null || list.Type == JTokenType.Null ? new List<string>() : list.ToObject<List<string>>();
        }

        public static ExchangeMailboxEmailAddressResultDto Addresses(string role, string kind, string identity)
        {
            var addresses = Read<ExchangeMailboxEmailAddressResultDto>(role, "Get-" + kind, identity);
            addresses.EmailAddresses = addresses.EmailAddresses ?? new List<string>();
            return addresses;
        }

        /// <summary>
        /// Adds addresses of the organization's domains that no recipient holds yet.
        /// </summary>
        public static void AddAddresses(OrganizationDto organization, string role, string kind, string identity, List<string> addresses)
        {
            foreach (var address in addresses)
            {
                CheckDomain(organization, address);
                if (InUse(role, address))
                {
                    throw new SystemLevelException("The address " + address + " is in use.", ErrorCodes.AlreadyExist);
                }
            }
            var current = Addresses(role, kind, identity);
            SetAddresses(role, kind, identity, current.PrimarySmtpAddress, current.EmailAddresses.Union(addresses, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Deletes addresses the recipient holds, but not its primary one.
        /// </summary>
        public static void DeleteAddresses(string role, string kind, string identity, List<string> addresses)
        {
            var current = Addresses(role, kind, identity);
            if (addresses.Any(a => !current.EmailAddresses.Contains(a, StringComparer.OrdinalIgnoreCase)))
            {
                throw new SystemLevelException("The address is not the recipient's.", ErrorCodes.NotFound);
            }
            if (addresses.Contains(current.PrimarySmtpAddress, StringComparer.OrdinalIgnoreCase))
            {
                throw new SystemLevelException("The primary address cannot be deleted.", ErrorCodes.PreconditionFailed);
            }
            SetAddresses(role, kind, identity, current.PrimarySmtpAddress, current.EmailAddresses.Where(a => !addresses.Contains(a, StringComparer.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Makes one of the recipient's addresses its primary one.
        /// </summary>
        public static void SetPrimary(string role, string kind, string identity, string address)
        {
            var current = Addresses(role, kind, identity);
            var held = current.EmailAddresses.FirstOrDefault(a => string.Equals(a, address, StringComparison.OrdinalIgnoreCase));
            if (held == null)
            {
                throw new SystemLevelException("The address is not the recipient's.", ErrorCodes.NotFound);
            }
            SetAddresses(role, kind, identity, held, current.EmailAddresses);
        }

        private static void SetAddresses(string role, string kind, string identity, string primary, IEnumerable<string> addresses)
        {
            ManagedServers.Run(role, "Set-" + kind, new { Identity = identity, PrimarySmtpAddress = primary, EmailAddresses = addresses.ToList() });
        }

        /// <summary>
        /// Whether any recipient on the role's server holds the address.
        /// </summary>
        public static bool InUse(string role, string address)
        {
            return Kinds.SelectMany(k => ManagedServers.Run(role, "Get-" + k, new Dictionary<string, object>()))
                .Select(o => JObject.FromObject(o).ToObject<ExchangeMailboxEmailAddressResultDto>())
                .Any(o => string.Equals(o.PrimarySmtpAddress, address, StringComparison.OrdinalIgnoreCase)
                          || (o.EmailAddresses != null && o.EmailAddresses.Contains(address, StringComparer.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// An address must be of the organization's Exchange domain or one of its suffixes.
        /// </summary>
        public static void CheckDomain(OrganizationDto organization, string address)
        {
            var at = (address ?? "").IndexOf('@');
            var domain = at < 1 ? null : address.Substring(at + 1);
            if (domain == null || !(string.Equals(domain, organization.SystemDomain, StringComparison.OrdinalIgnoreCase)
                                    || DataStore.Where<OrganizationSuffixDto>(s => s.OrganizationId == organization.Id && string.Equals(s.Suffix, domain, StringComparison.OrdinalIgnoreCase)).Any()))
            {
                throw new SystemLevelException("The address " + address + " is not of the organization's domains.", ErrorCodes.InvalidData);
            }
        }
    }
}

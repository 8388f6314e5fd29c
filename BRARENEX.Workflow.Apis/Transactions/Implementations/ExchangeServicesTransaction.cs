/*
 * Reads an organization's mailboxes from the Exchange server and resolves a mail domain for a
 * recipient organization. The domain is returned as JSON text holding its id and suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The organizations' Exchange services: mailboxes and mail domains.
    /// </summary>
    public partial class ExchangeServicesTransaction : IExchangeServicesTransaction, IExchangeMailDomainTransaction
    {
        public List<SystemMailboxDto> GetAllSysDomainMailboxes(int organizationId)
        {
            var organization = Organizations.FindWithExchange(organizationId, null);
            // Keeps only mailboxes whose primary address ends, ignoring case, in "@" plus the
            // organization's system domain. A mailbox without PrimarySmtpAddress is dropped, and
            // DisplayName may be null.
            return ManagedServers.Run(ManagedServers.Exchange, "Get-Mailbox", new { Organization = organization.SystemName })
                .Select(m => new SystemMailboxDto
                {
                    Identity = Convert.ToString(m["Identity"]),
                    DisplayName = m.ContainsKey("DisplayName") ? Convert.ToString(m["DisplayName"]) : null,
                    PrimarySmtpAddress = m.ContainsKey("PrimarySmtpAddress") ? Convert.ToString(m["PrimarySmtpAddress"]) : null
                })
                .Where(m => m.PrimarySmtpAddress != null && m.PrimarySmtpAddress.EndsWith("@" + organization.SystemDomain, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public string GetExchangeMailDomain(string smtpIpAddress, string mailDomain, int recipientOrganizationId, int mailDomainId)
        {
            // When the SMTP address belongs to the Exchange role, the organization is looked up
            // with FindWithExchange; otherwise it is looked up with plain Find.
            var organization = ManagedServers.RoleOf(smtpIpAddress) == ManagedServers.Exchange
                ? Organizations.FindWithExchange(recipientOrganizationId, null)
                : Organizations.Find(recipientOrganizationId, null);
            var domain = PublicFolderTransaction.MailDomain(organization, mailDomain, mailDomainId);
            // The result looks like {"id": 5, "name": "example.com"} as indented JSON text.
            return new JObject { ["id"] = domain.Id, ["name"] = domain.Suffix }.ToString();
        }
    }
}

/*
 * Sends public folder commands to the server role that ManagedServers.RoleOf picks for the given
 * server name, always looking the folder up first through PublicFolderTransaction.Folder by its
 * id. Folder reads and permission changes address the folder by its Identity and keep only the
 * first object the run returns, while address, sender-list and forwarding work addresses the
 * folder's mail object by its Alias. Sender-list changes reduce each recipient to its alias or
 * email, and Named wraps those strings back into recipient objects for ExchangeRecipients. The
 * JObject settings passed in keep their values in a Parameters array of Name/Value pairs, which
 * Parameter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Transactions.Implementations;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Provisioning.Endpoints
{
    /// <summary>
    /// The public folder commands, sent to the server given (an Exchange or Office 365 one). A
    /// folder's mail object (its alias) holds its addresses, sender lists and forwarding.
    /// </summary>
    public static class ExchangeService
    {
        /// <summary>
        /// Used both as the recipient type handed to ExchangeRecipients and to build the cmdlet
        /// names Set-MailPublicFolder and Get-MailPublicFolder.
        /// </summary>
        internal const string MailPublicFolder = "MailPublicFolder";

        /// <summary>
        /// Runs the process's client permission command for the entry's subject and rights; the
        /// folder's object as the server then holds it.
        /// </summary>
        public static object PostExchangePublicFolderPermissions(int publicFolderId, JObject permission, string server, string process)
        {
            // The cmdlet name is built from the process, so a process of Add runs
            // Add-PublicFolderClientPermission; subject and rights are read as strings from the
            // permission entry, and only the first object of the run's output is returned.
            return JObject.FromObject(ManagedServers.Run(ManagedServers.RoleOf(server), process + "-PublicFolderClientPermission",
                new { PublicFolderTransaction.Folder(publicFolderId).Identity, User = (string)permission["subject"], AccessRights = (string)permission["rights"] })[0]);
        }

        public static JObject GetExchangePublicFolder(int publicFolderId, string server)
        {
            return Get(publicFolderId, server, "Get-PublicFolder");
        }

        public static JObject GetExchangePublicFolderPermissions(int publicFolderId, string server)
        {
            return Get(publicFolderId, server, "Get-PublicFolderClientPermission");
        }

        private static JObject Get(int publicFolderId, string server, string command)
        {
            // Only the first object of the command's output is kept, and the folder is addressed
            // by its Identity rather than its alias.
            return JObject.FromObject(ManagedServers.Run(ManagedServers.RoleOf(server), command, new { PublicFolderTransaction.Folder(publicFolderId).Identity })[0]);
        }

        public static JObject GetPublicFolderEmailAddresses(int publicFolderId, string server)
        {
            // Reads the addresses of the folder's mail object by alias; unlike the sender-list
            // calls, no organization is passed.
            return JObject.FromObject(ExchangeRecipients.Addresses(ManagedServers.RoleOf(server), MailPublicFolder, PublicFolderTransaction.Folder(publicFolderId).Alias));
        }

        public static List<ExchangeRecipientDto> GetPublicFolderAcceptedSenders(int publicFolderId, string server)
        {
            return Senders(publicFolderId, server, GlobalConstants.PublicFolderAcceptedSendersClass);
        }

        public static List<ExchangeRecipientDto> GetPublicFolderRejectedSenders(int publicFolderId, string server)
        {
            return Senders(publicFolderId, server, GlobalConstants.PublicFolderRejectedSendersClass);
        }

        public static void AddPublicFolderAcceptedSenders(int publicFolderId, JObject authConfig, string server)
        {
            ChangeSenders(publicFolderId, server, GlobalConstants.PublicFolderAcceptedSendersClass, Sender(authConfig), true);
        }

        public static void RemovePublicFolderAcceptedSenders(int publicFolderId, JObject authConfig, string server)
        {
            ChangeSenders(publicFolderId, server, GlobalConstants.PublicFolderAcceptedSendersClass, Sender(authConfig), false);
        }

        public static void AddPublicFolderRejectedSenders(int publicFolderId, JObject authConfig, string server)
        {
            ChangeSenders(publicFolderId, server, GlobalConstants.PublicFolderRejectedSendersClass, Sender(authConfig), true);
        }

        public static void RemovePublicFolderRejectedSenders(int publicFolderId, JObject authConfig, string server)
        {
            ChangeSenders(publicFolderId, server, GlobalConstants.PublicFolderRejectedSendersClass, Sender(authConfig), false);
        }

        private static string Parameter(JObject setting, string name)
        {
            // Finds the entry of the Parameters array whose Name equals name exactly and returns
            // its Value as a string; a setting without such an entry makes First throw, so every
            // name asked for must be present.
            return (string)setting["Parameters"].First(p => (string)p["Name"] == name)["Value"];
        }

        private static ExchangeRecipientDto[] Sender(JObject authConfig)
        {
            // Wraps the setting's single PrimarySmtpAddress in a one-element array, so each add or
            // remove call changes exactly one sender.
            return new[] { new ExchangeRecipientDto { Email = Parameter(authConfig, "PrimarySmtpAddress") } };
        }

        /// <summary>
        /// The recipients of the folder's sender list (the property its class names).
        /// </summary>
        internal static List<ExchangeRecipientDto> Senders(int publicFolderId, string server, string senderClass)
        {
            var folder = PublicFolderTransaction.Folder(publicFolderId);
            return ExchangeRecipients.List<ExchangeRecipientDto>(folder.OrganizationId, ManagedServers.RoleOf(server), MailPublicFolder, folder.Alias, senderClass);
        }

        /// <summary>
        /// Adds recipients of the organization (named by alias or address) to the sender list or
        /// removes them.
        /// </summary>
        internal static void ChangeSenders(int publicFolderId, string server, string senderClass, IEnumerable<ExchangeRecipientDto> recipients, bool add)
        {
            var folder = PublicFolderTransaction.Folder(publicFolderId);
            // Each recipient is named by its Alias, or by its Email when the alias is null or
            // empty, so a recipient with an empty alias and an email is sent as that email.
            ExchangeRecipients.Change(folder.OrganizationId, ManagedServers.RoleOf(server), MailPublicFolder, folder.Alias, senderClass,
                Named(recipients.Select(r => string.IsNullOrEmpty(r.Alias) ? r.Email : r.Alias)), add);
        }

        internal static IEnumerable<ExchangeRecipientDto> Named(IEnumerable<string> names)
        {
            // Turns plain names back into recipient objects holding the name as Alias, the form
            // ExchangeRecipients.Named takes.
            return ExchangeRecipients.Named(names.Select(n => new ExchangeRecipientDto { Alias = n }));
        }

        /// <summary>
        /// Sets the forwarding of the setting's ForwardingAddress (a recipient of the folder's
        /// organization, or none) and DeliverToMailboxAndForward.
        /// </summary>
        public static void UpdatePublicFolderForwardingAddress(int publicFolderId, JObject pfConfigKeyValue, string server)
        {
            var folder = PublicFolderTransaction.Folder(publicFolderId);
            var address = Parameter(pfConfigKeyValue, "ForwardingAddress");
            // A null or empty address skips Resolve and is sent to Set-MailPublicFolder as is; a
            // non-empty one is resolved within the folder's organization before the Set runs.
            if (!string.IsNullOrEmpty(address))
            {
                ExchangeRecipients.Resolve(folder.OrganizationId, Named(new[] { address }), null);
            }
            // DeliverToMailboxAndForward is true only for the text true in any case, so True gives
            // true while yes, 1 or an empty value give false.
            ManagedServers.Run(ManagedServers.RoleOf(server), "Set-" + MailPublicFolder, new
            {
                Identity = folder.Alias,
                ForwardingAddress = address,
                DeliverToMailboxAndForward = string.Equals(Parameter(pfConfigKeyValue, "DeliverToMailboxAndForward"), "true", StringComparison.OrdinalIgnoreCase)
            });
        }

        public static ExchangeMailboxForwardingDto GetExchangePublicFolderForwardingAddress(int publicFolderId, string server)
        {
            // Reads the forwarding settings by running Get-MailPublicFolder on the folder's alias.
            return ExchangeRecipients.Read<ExchangeMailboxForwardingDto>(ManagedServers.RoleOf(server), "Get-" + MailPublicFolder, PublicFolderTransaction.Folder(publicFolderId).Alias);
        }
    }
}

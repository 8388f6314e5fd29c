/*
 * Keeps the panel's record of public folders in step with the servers of one role. Each operation
 * first looks the folder up by panel id, accepting it only on a server whose ManagedServers role
 * matches the _role the subclass fixes. It then runs the server command, and only after that
 * writes the record through DataStore. Insert builds the folder's identity, alias and addresses
 * from the organization, creates the folder, mail-enables it and stores it. MailEnable and the
 * disable paths keep MailEnabled matching the server's mail object. The two subclasses fix the
 * role and add their own entry points, such as the Office 365 owner grant after creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Resources;
using BRARENEX.DAL;
using BRARENEX.Provisioning.Endpoints;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Exchange;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Public folders of the servers of one role (Exchange or Office 365): the panel's record of
    /// each, the folder on its server, and the folder's mail object (Alias) while it is mail-enabled.
    /// </summary>
    public abstract class PublicFolderTransaction
    {
        /// <summary>
        /// Role name that every lookup, search and server command is tied to; set once by the
        /// subclass constructor, so a folder on a server of the other role reads as not found.
        /// </summary>
        private readonly string _role;

        protected PublicFolderTransaction(string role)
        {
            _role = role;
        }

        /// <summary>
        /// The folder, of whatever server; NotFound when there is none.
        /// </summary>
        internal static PFTreeDto Folder(int publicFolderId)
        {
            // No role check here, unlike GetPublicFolderl, so a static caller reaches a folder on
            // a server of either role.
            var folder = DataStore.Find<PFTreeDto>(publicFolderId);
            return folder ?? NotFound();
        }

        /// <summary>
        /// Declared to return PFTreeDto though it only throws, so it can stand as the right operand
        /// of ?? in Folder and Find and turn a null lookup into the NotFound error.
        /// </summary>
        private static PFTreeDto NotFound()
        {
            throw new SystemLevelException(ValidationMessages.PublicFolderNotFound, ErrorCodes.NotFound);
        }

        /// <summary>
        /// The folder when a server of this role holds it, else null.
        /// </summary>
        public PFTreeDto GetPublicFolderl(int publicFolderId)
        {
            var folder = DataStore.Find<PFTreeDto>(publicFolderId);
            // A folder that exists but sits on a server of the other role yields null, the same as
            // an unknown id; e.g. with _role Office 365, a folder whose Server resolves to the
            // Exchange role is hidden.
            return folder != null && ManagedServers.RoleOf(folder.Server) == _role ? folder : null;
        }

        /// <summary>
        /// Role-checked lookup that throws NotFound; every operation below goes through it, so none
        /// acts on a folder outside this role.
        /// </summary>
        protected PFTreeDto Find(int publicFolderId)
        {
            var folder = GetPublicFolderl(publicFolderId);
            return folder ?? NotFound();
        }

        public string GetPublicFolderServer(int publicFolderId)
        {
            var folder = GetPublicFolderl(publicFolderId);
            // Null rather than an exception for a missing or other-role folder.
            return folder == null ? null : folder.Server;
        }

        public string GetPublicFolderUniqueName(int publicFolderId)
        {
            return Find(publicFolderId).Identity;
        }

        public JObject GetExchangePublicFolderDetails(int publicFolderId)
        {
            // Serializes the whole stored record, Permissions included, not a reading from the
            // server.
            return JObject.FromObject(Find(publicFolderId));
        }

        protected TResult Search<TResult, TItem>(ExgMailboxSearchDto searchDto) where TResult : PagedResultDto<TItem>, new()
        {
            // OrganizationId 0 means every organization; a folder matches when its name or primary
            // SMTP address Matches the search term, and only folders on this role's servers are
            // kept.
            var found = DataStore.Where<PFTreeDto>(f => (searchDto.OrganizationId == 0 || f.OrganizationId == searchDto.OrganizationId)
                                                       && (f.Name.Matches(searchDto.SearchTerm) || f.PrimarySmtpAddress.Matches(searchDto.SearchTerm))
                                                       && ManagedServers.RoleOf(f.Server) == _role);
            // TotalCount is the count before paging, so e.g. 23 matches with page size 10 give 10
            // Items on page 1 and TotalCount 23.
            return new TResult
            {
                Items = found.SortBy(searchDto.SortColumn, searchDto.SortOrder).Page(searchDto.PageNo, searchDto.PageSize).Cast<TItem>().ToList(),
                TotalCount = found.Count
            };
        }

        /// <summary>
        /// The organization's mail domain of that name (its Exchange domain, else its Office 365
        /// tenant's, id 0, or a UPN suffix), or of that id when no name is given; an empty name and
        /// id 0 is the Exchange (or tenant) domain.
        /// </summary>
        internal static OrganizationSuffixDto MailDomain(OrganizationDto organization, string name, int id)
        {
            // SystemDomain is the organization's Exchange domain; an organization without one
            // falls back to its Office 365 tenant domain.
            var domain = organization.SystemDomain ?? Office365ResourceMailboxTransaction.TenantDomain(organization);
            // No name together with id 0, or a name equal to that domain ignoring case, gives a
            // suffix built here with only OrganizationId and Suffix set, not one read from
            // DataStore.
            if ((string.IsNullOrEmpty(name) && id == 0) || string.Equals(name, domain, StringComparison.OrdinalIgnoreCase))
            {
                return new OrganizationSuffixDto { OrganizationId = organization.Id, Suffix = domain };
            }
            // With no name the stored suffix is matched by id, otherwise by name ignoring case;
            // e.g. an empty name and id 7 finds suffix 7 of this organization, and a suffix of
            // another organization never matches.
            var suffix = DataStore.Find<OrganizationSuffixDto>(s => s.OrganizationId == organization.Id
                                                                    && (string.IsNullOrEmpty(name) ? s.Id == id : string.Equals(s.Suffix, name, StringComparison.OrdinalIgnoreCase)));
            if (suffix == null)
            {
                // The message names the domain by name, or by id when the name is null.
                throw new SystemLevelException("The mail domain '" + (name ?? id.ToString()) + "' is not the organization's.", ErrorCodes.InvalidData);
            }
            return suffix;
        }

        /// <summary>
        /// Makes the folder on the server, mail-enabled at its domain (and the secondary one), for
        /// the organization, whose recipient PFOwner (then named by alias) will own it.
        /// </summary>
        protected PFTreeDto Insert(O365PublicFolderDto input, string server)
        {
            // Rejects a server outside this role before anything else runs, so nothing is made on
            // the wrong kind of server.
            if (ManagedServers.RoleOf(server) != _role)
            {
                throw new SystemLevelException("Server '" + server + "' holds no " + _role + " role.", ErrorCodes.InvalidData);
            }
            // An Exchange folder needs an organization set up for Exchange (FindWithExchange); an
            // Office 365 one takes the organization Find returns.
            var organization = _role == ManagedServers.Exchange
                ? Organizations.FindWithExchange(input.RecipientOrganizationId, null)
                : Organizations.Find(input.RecipientOrganizationId, null);
            // The owner as given is resolved to a recipient of the organization, and input.PFOwner
            // is overwritten with its SystemName, so later steps such as the Office 365 owner
            // grant use the resolved name.
            input.PFOwner = ExchangeRecipients.Resolve(organization.Id, ExchangeService.Named(new[] { input.PFOwner }), null)[0].SystemName;
            // Local part of every address is the name with its spaces removed, lower-cased; e.g.
            // PFName 'Sales Team' gives 'salesteam'.
            var local = input.PFName.Replace(" ", "").ToLowerInvariant();
            var folder = new PFTreeDto
            {
                OrganizationId = organization.Id,
                Server = server,
                Name = input.PFName,
                Identity = "\\" + organization.SystemName + "\\" + input.PFName,
                Alias = organization.SystemName + "_" + local,
                PrimarySmtpAddress = local + "@" + MailDomain(organization, input.MailDomain, input.MailDomainId).Suffix
            };
            // The primary address comes first, then the same local part at the secondary domain
            // when one is named; MailDomain throws if either domain is not the organization's.
            var addresses = new List<string> { folder.PrimarySmtpAddress };
            if (!string.IsNullOrEmpty(input.SecondaryMailDomain))
            {
                addresses.Add(local + "@" + MailDomain(organization, input.SecondaryMailDomain, input.SecondaryMailDomainId).Suffix);
            }
            // Duplicates are judged by Identity and server. The check runs after the domains are
            // validated and before any server command, so a duplicate leaves the server untouched.
            if (DataStore.Find<PFTreeDto>(f => f.Identity == folder.Identity && f.Server == server) != null)
            {
                throw new SystemLevelException("The public folder exists already.", ErrorCodes.AlreadyExist);
            }
            // Order matters: the folder must exist on the server before MailEnable names it as
            // PublicFolder, and the record is stored only after both commands succeed.
            ManagedServers.Run(_role, "New-PublicFolder", new { folder.Identity, folder.Name, Organization = organization.SystemName });
            MailEnable(folder, addresses);
            return DataStore.Insert(folder);
        }

        private void MailEnable(PFTreeDto folder, List<string> addresses)
        {
            // Every address is checked against the role's recipients before the server is asked,
            // so one address in use fails the whole enable and nothing changes on the server.
            if (addresses.Any(a => ExchangeRecipients.InUse(_role, a)))
            {
                throw new SystemLevelException("An address of the folder is in use.", ErrorCodes.AlreadyExist);
            }
            // Creates the mail object under the folder's Alias, bound to the folder's Identity,
            // with all addresses and the primary among them.
            ManagedServers.Run(_role, "Enable-" + ExchangeService.MailPublicFolder, new
            {
                Identity = folder.Alias,
                PublicFolder = folder.Identity,
                folder.PrimarySmtpAddress,
                EmailAddresses = addresses
            });
            // Only the in-memory record changes here; callers persist it (Insert by storing the
            // new record, EnableDisablePublicFolder by Update).
            folder.MailEnabled = true;
        }

        /// <summary>
        /// Keeps the client permission entry the server returned (User, AccessRights) with the folder.
        /// </summary>
        public void SaveExchangePublicFolderPermissions(JObject permission, int publicFolderId, string smtpIpAddress)
        {
            var folder = Find(publicFolderId);
            var user = (string)permission["User"];
            // One entry per user: an earlier entry for the same user, ignoring case, is removed
            // before the new one is added, so saving twice replaces rather than duplicates.
            folder.Permissions.RemoveAll(p => string.Equals(p.User, user, StringComparison.OrdinalIgnoreCase));
            folder.Permissions.Add(new UpdatePFClientPermission { User = user, AccessRights = (string)permission["AccessRights"] });
            DataStore.Update(folder);
        }

        protected void Grant(PFTreeDto folder, JObject permission)
        {
            // What gets saved is the server's reply, not the request, so the stored rights are
            // those the server reports.
            var result = (JObject)ExchangeService.PostExchangePublicFolderPermissions(folder.Id, permission, folder.Server, GlobalConstants.PROCESSA);
            SaveExchangePublicFolderPermissions(result, folder.Id, folder.Server);
        }

        public bool DeleteExchangePublicFolder(int publicFolderId)
        {
            var folder = Find(publicFolderId);
            // The mail object is removed before the folder itself, and only when the record says
            // the folder is mail-enabled.
            if (folder.MailEnabled)
            {
                ManagedServers.Run(_role, "Disable-" + ExchangeService.MailPublicFolder, new { Identity = folder.Alias });
            }
            ManagedServers.Run(_role, "Remove-PublicFolder", new { folder.Identity });
            return DataStore.Delete<PFTreeDto>(publicFolderId);
        }

        public bool UpdateExchangePublicFolderGeneralProperties(int publicFolderId, ExchangePublicFolderGeneralPropertiesDto input)
        {
            return SetProperties(publicFolderId, input);
        }

        private bool SetProperties(int publicFolderId, object input)
        {
            // General and advanced properties both go through this one Set-PublicFolder write on
            // the folder's Identity; true is returned whenever Write does not throw.
            ExchangeRecipients.Write(_role, "Set-PublicFolder", Find(publicFolderId).Identity, input);
            return true;
        }

        public ExchangePublicFolderGeneralPropertiesDto GetExchangePublicFolderGeneralProperties(int publicFolderId)
        {
            return ExchangeRecipients.Read<ExchangePublicFolderGeneralPropertiesDto>(_role, "Get-PublicFolder", Find(publicFolderId).Identity);
        }

        public bool UpdateExchangePublicFolderAdvancedProperties(int publicFolderId, ExchangePublicFolderAdvancedPropertiesDto input)
        {
            return SetProperties(publicFolderId, input);
        }

        public ExchangePublicFolderAdvancedPropertiesDto GetExchangePublicFolderAdvancedProperties(int publicFolderId)
        {
            return ExchangeRecipients.Read<ExchangePublicFolderAdvancedPropertiesDto>(_role, "Get-PublicFolder", Find(publicFolderId).Identity);
        }

        public JObject GetPublicFolderPermissions(int publicFolderId)
        {
            var folder = Find(publicFolderId);
            // Permissions come from the panel's record, as kept by
            // SaveExchangePublicFolderPermissions, not from the server.
            return JObject.FromObject(new { folder.Identity, folder.Permissions });
        }

        /// <summary>
        /// Grants the default entry's rights to the Default user, then the input's rights to the
        /// user, a recipient of the folder's organization.
        /// </summary>
        public bool UpdateExchangePublicFolderPermissions(int publicFolderId, JObject dfltRights, UpdatePFClientPermission input)
        {
            var folder = Find(publicFolderId);
            // The user is resolved within the folder's own organization before any grant, so a
            // user that does not resolve stops the call with nothing granted.
            var user = ExchangeRecipients.Resolve(folder.OrganizationId, ExchangeService.Named(new[] { input.User }), null)[0].SystemName;
            // dfltRights is changed in place: its subject becomes Default whatever the caller set.
            dfltRights["subject"] = "Default";
            Grant(folder, dfltRights);
            Grant(folder, new JObject { ["subject"] = user, ["rights"] = input.AccessRights });
            return true;
        }

        public JObject GetPublicFolderEmailAddresses(int publicFolderId)
        {
            return ExchangeService.GetPublicFolderEmailAddresses(publicFolderId, Find(publicFolderId).Server);
        }

        public ExchangePublicFolderEmailAddressDto AddPublicFolderSMTPAliases(int publicFolderId, AddRecipientEmailAddressDto input)
        {
            var folder = Find(publicFolderId);
            var organization = Organizations.Find(folder.OrganizationId, null);
            // The organization passed on carries only its Id and the domain MailDomain gives for
            // no name and id 0, that is, the Exchange or tenant domain.
            ExchangeRecipients.AddAddresses(new OrganizationDto { Id = organization.Id, SystemDomain = MailDomain(organization, null, 0).Suffix },
                _role, ExchangeService.MailPublicFolder, folder.Alias, input.EmailAddresses);
            // The addresses are read back from the server after the change rather than built
            // locally.
            return GetPublicFolderEmailAddresses(publicFolderId).ToObject<ExchangePublicFolderEmailAddressDto>();
        }

        public ExchangePublicFolderEmailAddressDto DeletePublicFolderEmailAddresses(int publicFolderId, DeleteRecipientEmailAddressDto mbxDet)
        {
            ExchangeRecipients.DeleteAddresses(_role, ExchangeService.MailPublicFolder, Find(publicFolderId).Alias, mbxDet.EmailAddresses);
            return GetPublicFolderEmailAddresses(publicFolderId).ToObject<ExchangePublicFolderEmailAddressDto>();
        }

        /// <summary>
        /// Mail-enables the folder at its primary address, or takes its mail object away.
        /// </summary>
        public StatusDto EnableDisablePublicFolder(int publicFolderId, ExchangePublicFolderEnableDisableDto pfDet)
        {
            var folder = Find(publicFolderId);
            // Asking for the state the record already has is refused as a failed precondition, so
            // the server is never asked to enable or disable twice.
            if (folder.MailEnabled == pfDet.MailEnabled)
            {
                throw new SystemLevelException("The public folder is " + (folder.MailEnabled ? "mail-enabled" : "not mail-enabled") + " already.", ErrorCodes.PreconditionFailed);
            }
            if (pfDet.MailEnabled)
            {
                // Enabling here uses the primary address alone; no secondary domain address is
                // added.
                MailEnable(folder, new List<string> { folder.PrimarySmtpAddress });
            }
            else
            {
                ManagedServers.Run(_role, "Disable-" + ExchangeService.MailPublicFolder, new { Identity = folder.Alias });
                folder.MailEnabled = false;
            }
            // The record is persisted once, after the server command, in both directions.
            DataStore.Update(folder);
            return new StatusDto { IsSuccess = true, Message = folder.MailEnabled ? "Public folder mail-enabled." : "Public folder mail-disabled." };
        }
    }

    public class ExchangePublicFolderTransaction : PublicFolderTransaction, IExchangePublicFolderTransaction
    {
        public ExchangePublicFolderTransaction()
            : base(ManagedServers.Exchange)
        {
        }

        public PaginationDto<object> GetAllExchangePublicFolders(ExchangePublicFolderSearchDto searchDto)
        {
            return Search<PaginationDto<object>, object>(searchDto);
        }

        public PFTreeDto InsertExchangePublicFolder(ExchangePublicFolderDto input)
        {
            // The caller picks the server through SmtpIpAddress; Insert rejects it unless it holds
            // the Exchange role.
            return Insert(input, input.SmtpIpAddress);
        }
    }

    /// <summary>
    /// Office 365 variant: folders always go to the server ManagedServers gives for the role, and
    /// the owner gets rights right after creation.
    /// </summary>
    public class Office365PublicFolderTransaction : PublicFolderTransaction, IOffice365PublicFolderTransaction
    {
        public Office365PublicFolderTransaction()
            : base(ManagedServers.Office365)
        {
        }

        public DataResultSet<O365PublicFolderGridDto> GetAllO365PublicFolders(O365PublicFolderSearchDto searchDto)
        {
            return Search<DataResultSet<O365PublicFolderGridDto>, O365PublicFolderGridDto>(searchDto);
        }

        /// <summary>
        /// Makes the folder on the Office 365 server with full rights for its owner.
        /// </summary>
        public PFTreeDto AddO365PublicFolder(O365PublicFolderDto input)
        {
            var folder = Insert(input, ManagedServers.ServerOf(ManagedServers.Office365).Name);
            // Insert has replaced input.PFOwner with the resolved SystemName, so this grant goes
            // to the resolved recipient.
            Grant(folder, new JObject { ["subject"] = input.PFOwner, ["rights"] = "rwidpsa" });
            // Re-read so the returned record includes the permission entry Grant just saved.
            return Find(folder.Id);
        }

        public bool UpdateO365PublicFolderPermissions(int publicFolderId, UpdatePFClientPermission input)
        {
            // The Default user's rights are fixed at 'l' here, while the input's user gets the
            // rights it carries.
            return UpdateExchangePublicFolderPermissions(publicFolderId, new JObject { ["rights"] = "l" }, input);
        }

        public List<ExchangeRecipientDto> GetPublicFolderSenders(int publicFolderId, string senderClass)
        {
            return ExchangeService.Senders(publicFolderId, Find(publicFolderId).Server, senderClass);
        }

        public void ChangePublicFolderSenders(int publicFolderId, string senderClass, ExchangeRecipientListDto input, bool add)
        {
            ExchangeService.ChangeSenders(publicFolderId, Find(publicFolderId).Server, senderClass, input.Recipients, add);
        }

        public ExchangeMailboxForwardingDto GetPublicFolderForwardingAddress(int publicFolderId)
        {
            return ExchangeService.GetExchangePublicFolderForwardingAddress(publicFolderId, Find(publicFolderId).Server);
        }

        public ExchangeMailboxForwardingDto UpdatePublicFolderForwardingAddress(int publicFolderId, ExchangeMailboxForwardingDto input)
        {
            // The forwarding setting's Parameters[1] takes the deliver-and-forward flag as its
            // ToString text and Parameters[2] the forwarding address; the setting goes to the
            // folder's server as JSON.
            var setting = ExchangePublicFolderAuth.GetPublicFolderAuthClass(GlobalConstants.PublicFolderForwardingClass);
            setting.Parameters[1].Value = input.DeliverToMailboxAndForward.ToString();
            setting.Parameters[2].Value = input.ForwardingAddress;
            ExchangeService.UpdatePublicFolderForwardingAddress(publicFolderId, ExchangePublicFolderAuth.ExportToJson(setting), Find(publicFolderId).Server);
            // Returns what the server reports after the update.
            return GetPublicFolderForwardingAddress(publicFolderId);
        }
    }
}

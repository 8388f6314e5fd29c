/*
 * Links the panel's records of registered domains and registrant contacts with the domain
 * registry, reached through DomainRegistry.Run. Most methods load the record with Domain, which
 * can also check the owner. They then call the registry and write the record afterwards, so a
 * registry call that throws stops the store write. At the registry, contacts are kept per
 * registrant and TLD: CopyTo recreates a contact under the handle "<handle>-<tldId>" and records
 * it, and the copy, migrate and transfer methods build on it. Registrant lookups by id and TLD
 * ownership checks come from DomainRegistrantsTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Common.Constants;
using BRARENEX.Common.Helpers;
using BRARENEX.DAL;
using BRARENEX.Provisioning.Endpoints.Contracts;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.DomainRegistration;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using ZARegistry.Dtos;
using DomainContactDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainContactDto;
using DomainNameServersDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainNameServersDto;
using DomainRenewDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainRenewDto;
using ContactDto = BRARENEX.Provisioning.Dtos.Domains.Response.DomainContactDto;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Registered domains and the registrants' contact handles: the records are the panel's, the
    /// domains, their contacts, locks, nameservers and auth info live at the domain registry.
    /// </summary>
    public class DomainRegistrationTransaction : IDomainRegistrationTransaction
    {
        public List<RegisteredDomainDto> GetAllRegisteredDomains(RegisteredDomainSearchDto searchDto, long correlationId)
        {
            // A RegistrantId or TldId of 0 turns that filter off. The result is sorted, then
            // paged.
            return DataStore.Where<RegisteredDomainDto>(d => d.DomainName.Matches(searchDto.SearchKeyword)
                                                             && (searchDto.RegistrantId == 0 || d.RegistrantId == searchDto.RegistrantId)
                                                             && (searchDto.TldId == 0 || d.TldId == searchDto.TldId))
                .SortBy(searchDto.OrderBy, searchDto.OrderDirection).Page(searchDto.PageNo, searchDto.PageSize);
        }

        public bool CheckDomainAvailability(string domainName, int apiUserId, long correlationId)
        {
            return DomainRegistry.Run(c => c.CheckDomainAvailability(domainName));
        }

        /// <summary>
        /// Registers the domain at the registry for the owner and keeps it with the expiry date the registry holds.
        /// </summary>
        public RegisteredDomainDto Register(RegisteredDomainDto input, int ownerId, long correlationId)
        {
            // Domain info is read back only when RegisterDomain returns true. Its ExpiryDate
            // becomes the stored expiry, so the record carries the registry's date and not the
            // caller's.
            var info = DomainRegistry.Run(c => c.RegisterDomain(input) ? c.GetDomainInfo(input.DomainName) : null);
            // The owner is both the owner and the one who added the domain, with the date in UTC.
            input.OwnerId = ownerId;
            input.AddedBy = ownerId;
            input.AddedDate = DateTime.UtcNow;
            input.ExpiryDate = info.ExpiryDate;
            return DataStore.Insert(input);
        }

        public RegisteredDomainDto GetRegisteredDomainDetails(int ownerId, int registrationId, int apiUserId, long correlationId)
        {
            return Domain(registrationId, ownerId);
        }

        /// <summary>
        /// The domain's password: its auth info code at the registry, which the panel gives with the domain's info calls.
        /// </summary>
        public RegisteredDomainDto ChangePassword(DomainChangePasswordDto inputDto, int apiUserId, long correlationId)
        {
            var domain = Domain(inputDto.DomainRegistrationId);
            domain.Password = inputDto.Password;
            // The code is sent to the registry first. The record is written only after that call
            // returns, so a refused code is not stored.
            DomainRegistry.Run(c => c.GetAuthInfo(domain.DomainName, domain.Password));
            DataStore.Update(domain);
            return domain;
        }

        /// <summary>
        /// A domain's nameservers are set at the registry; a sub-domain takes them in the panel only
        /// and answers null.
        /// </summary>
        public DomainDetailDto ChangeNameservers(DomainNameServersDto inputDto, int apiUserId, long correlationId)
        {
            var domain = Domain(inputDto.DomainRegistrationId);
            // The name comes from the stored record, so any domain name the caller sent is
            // replaced before the registry call.
            inputDto.DomainName = domain.DomainName;
            domain.NameServers = inputDto.NameServers;
            // The sub-domain test compares the request's Type with the sub-domain resource
            // constant. The record is updated in both cases.
            var subDomain = inputDto.Type == ProvisioningDefaultsConstants.RESOURCE_TYPE_SUB_DOMAIN;
            if (!subDomain)
            {
                DomainRegistry.Run(c => c.UpdateDomainNameServers(inputDto));
            }
            DataStore.Update(domain);
            return subDomain ? null : Detail(domain);
        }

        public DomainLockDto ChangeDomainLockStatus(DomainLockStatusDto inputDto, int apiUserId, long correlationId)
        {
            // The name comes from the record, which must exist. The lock status is read back only
            // when SetDomainLockStatus returns true; otherwise the method answers null.
            inputDto.DomainName = Domain(inputDto.DomainRegistrationId).DomainName;
            return DomainRegistry.Run(c => c.SetDomainLockStatus(inputDto) ? c.GetDomainLockStatus(inputDto.DomainName) : null);
        }

        /// <summary>
        /// Mails the domain's EPP code, as the registry holds it, to the owner.
        /// </summary>
        public bool EmailEPPCode(int registrationId, int apiUserId, long correlationId)
        {
            var domain = Domain(registrationId);
            // The domain's own owner is passed, so the owner check in GetAuthInfo always passes
            // for this record. The mail goes to that owner's email address.
            var code = GetAuthInfo(registrationId, domain.OwnerId, apiUserId, correlationId).AuthInfo;
            SendEmailHelper.Send(DataStore.Find<UserDto>(domain.OwnerId).Email, "EPP code of " + domain.DomainName,
                "The EPP (transfer) code of " + domain.DomainName + " is " + code + ".");
            return true;
        }

        /// <summary>
        /// Drops the panel's record; the registry keeps the domain until it expires.
        /// </summary>
        public bool DeleteRegisteredDomain(int registrationId, int apiUserId, long correlationId)
        {
            // The record is loaded by registrationId, then deleted by its RegisteredDomainId. No
            // registry call is made.
            return DataStore.Delete<RegisteredDomainDto>(Domain(registrationId).RegisteredDomainId);
        }

        public RegisteredDomainDto RenewDomain(DomainRenewDto inputDto, int ownerId, int apiUserId, long correlationId)
        {
            var domain = Domain(inputDto.DomainRegistrationId, ownerId);
            inputDto.DomainName = domain.DomainName;
            // The record must belong to ownerId. The new expiry is read from the registry after a
            // successful renewal, then stored.
            domain.ExpiryDate = DomainRegistry.Run(c => c.RenewDomain(inputDto) ? c.GetDomainInfo(domain.DomainName) : null).ExpiryDate;
            DataStore.Update(domain);
            return domain;
        }

        public DomainInfoDto GetWhoIsDetails(int registrationId, int apiUserId, long correlationId)
        {
            var domain = Domain(registrationId);
            // The stored password goes with the info request.
            return DomainRegistry.Run(c => c.GetDomainInfo(domain.DomainName, true, domain.Password));
        }

        /// <summary>
        /// The owner's registrant account; 0 for none.
        /// </summary>
        public long GetRegistrantIdFromRegiDomain(int ownerId, long correlationId)
        {
            // The owner's first registrant id, as found in the store. FirstOrDefault gives 0 when
            // there is none.
            return DataStore.Where<Models.DomainRegistrants.DomainRegistrantDto>(r => r.OwnerId == ownerId).Select(r => r.Id).FirstOrDefault();
        }

        /// <summary>
        /// Who added the owner's first domain under the registrant; 0 for none.
        /// </summary>
        public long GetAddedByAddedDateFromDomainReg(int ownerId, string registrantType, int registrantId, long correlationId)
        {
            // Ordered by AddedDate, so the earliest domain's AddedBy is returned.
            return DataStore.Where<RegisteredDomainDto>(d => d.OwnerId == ownerId && d.RegistrantId == registrantId)
                .OrderBy(d => d.AddedDate).Select(d => d.AddedBy).FirstOrDefault();
        }

        public ResourceGroup CreateGroup(string groupName, object parent, List<ResourcePolicies> resourcePolicies, int apiUserId)
        {
            // Only wraps the policies as the group's Groups list. Nothing is stored or sent to the
            // registry.
            return new ResourceGroup { Groups = resourcePolicies };
        }

        /// <summary>
        /// Each policy's contact resource is the registry's contact of its handle.
        /// </summary>
        public ResourceGroup GetRegistrantDetails(ResourceGroup group, int ownerId, int apiUserId, long correlationId)
        {
            foreach (var policy in group.Groups)
            {
                // The first non-null handle among the policy's contacts is used. A policy with
                // none keeps its Resource unchanged.
                var handle = policy.Contacts.Select(c => c.Handle).FirstOrDefault(h => h != null);
                if (handle != null)
                {
                    policy.Resource[ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT] = Contact(handle);
                }
            }
            return group;
        }

        /// <summary>
        /// The domain's contacts by role, read from the registry.
        /// </summary>
        public ResourceGroup GetRegistrantDetails(RegisteredDomainDto domain, int ownerId, int apiUserId, long correlationId)
        {
            // Maps each role to the domain's handle for it. Example: a domain with a registrant
            // and an admin handle only gives two policies. Two roles that share a handle give two
            // policies, and the contact is fetched once for each.
            var roles = new Dictionary<string, string>
            {
                { ProvisioningDefaultsConstants.RESOURCE_REGISTRANT, domain.RegistrantHandle }, { "Admin", domain.AdminHandle },
                { "Tech", domain.TechHandle }, { "Billing", domain.BillingHandle }
            };
            return GetRegistrantDetails(CreateGroup(null, null, roles.Where(r => r.Value != null).Select(r => new ResourcePolicies
            {
                Service = ProvisioningDefaultsConstants.SERVICE_OPENPROVIDER,
                Key = ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT,
                Contacts = new List<Contacts> { new Contacts { Type = r.Key, Handle = r.Value } }
            }).ToList(), apiUserId), ownerId, apiUserId, correlationId);
        }

        /// <summary>
        /// Adds a domain registered elsewhere, with the handles its contacts give by type.
        /// </summary>
        public RegisteredDomainDto AddDomain(AddRegisteredDomainDto input, int ownerId, int addedBy, long correlationId)
        {
            // The domain name must not already be in the panel, compared exactly.
            if (DataStore.Find<RegisteredDomainDto>(d => d.DomainName == input.DomainName) != null)
            {
                throw new SystemLevelException("The domain is already in the panel.", ErrorCodes.AlreadyExist);
            }
            // The first contact of the given type wins over the direct handle field. Example:
            // Contacts holding a Tech contact "H1" with TechHandle "H2" gives "H1"; with no Tech
            // contact, "H2" is used.
            Func<string, string, string> handle = (type, given) => input.Contacts.Where(c => c.ContactType == type).Select(c => c.Handle).FirstOrDefault() ?? given;
            var domain = ObjectUtil.ConvertTo<RegisteredDomainDto>(input);
            domain.RegistrantHandle = handle(ProvisioningDefaultsConstants.RESOURCE_REGISTRANT, input.RegistrantHandle);
            domain.AdminHandle = handle("Admin", input.AdminHandle);
            domain.TechHandle = handle("Tech", input.TechHandle);
            domain.BillingHandle = handle("Billing", input.BillingHandle);
            domain.OwnerId = ownerId;
            domain.AddedBy = addedBy;
            domain.AddedDate = DateTime.UtcNow;
            return DataStore.Insert(domain);
        }

        public DomainDetailDto AdministrativeContact(DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            // Each role method passes a property name. SetContact sets that name by reflection on
            // both DomainContactsDto and RegisteredDomainDto, so both types must have such a
            // property; nameof keeps the name tied to it.
            return SetContact(inputDto, nameof(DomainContactsDto.AdminHandle));
        }

        public DomainDetailDto TechnicalContact(DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            return SetContact(inputDto, nameof(DomainContactsDto.TechHandle));
        }

        public DomainDetailDto RegistrantContact(DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            return SetContact(inputDto, nameof(DomainContactsDto.RegistrantHandle));
        }

        public DomainDetailDto BillContact(DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            return SetContact(inputDto, nameof(DomainContactsDto.BillingHandle));
        }

        /// <summary>
        /// Creates the contact at the registry and keeps its handle under the registrant's TLD.
        /// </summary>
        public ContactDto CreateContact(string registrantName, int ownerId, DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            // The registrant must exist under this name. The contact is created at the registry
            // before its handle is recorded, and what the registry then holds is returned.
            var registrant = Registrant(registrantName);
            DomainRegistry.Run(c => c.CreateContact(inputDto));
            DataStore.Insert(new RegistrantContactDto { RegistrantId = registrant.Id, TldId = inputDto.TldId, Handle = inputDto.Handle });
            return Contact(inputDto.Handle);
        }

        public ContactDto UpdateContact(string registrantName, int ownerId, DomainContactDto inputDto, int apiUserId, long correlationId)
        {
            // The handle must already be recorded for this registrant before the registry is asked
            // to change it.
            RegistrantContact(registrantName, inputDto.Handle);
            DomainRegistry.Run(c => c.UpdateContact(inputDto));
            return Contact(inputDto.Handle);
        }

        public List<RegistrantContactDto> GetAllContacts(string registrantName, int ownerId, DomainContactSearchDto input, int apiUserId, long correlationId)
        {
            var registrant = Registrant(registrantName);
            // A TldId of 0 lists the contacts under every TLD.
            return DataStore.Where<RegistrantContactDto>(r => r.RegistrantId == registrant.Id && (input.TldId == 0 || r.TldId == input.TldId)
                                                              && r.Handle.Matches(input.SearchKeyword))
                .Page(input.PageNo, input.PageSize);
        }

        public List<ContactDto> GetAllContactsWithDetails(string registrantName, int ownerId, DomainContactSearchDto searchDto, int apiUserId, long correlationId)
        {
            // Makes one registry read for each contact on the page.
            return GetAllContacts(registrantName, ownerId, searchDto, apiUserId, correlationId).Select(r => Contact(r.Handle)).ToList();
        }

        public ContactDto GetContactsDetails(string registrantName, string handle, int ownerId, int apiUserId, long correlationId)
        {
            return Contact(RegistrantContact(registrantName, handle).Handle);
        }

        public bool DeleteContact(string registrantName, string handle, int ownerId, DomainContactSearchDto searchDto, int apiUserId, long correlationId)
        {
            // The contact is deleted at the registry before the panel record, so the record is
            // kept when the registry call throws.
            var contact = RegistrantContact(registrantName, handle);
            DomainRegistry.Run(c => c.DeleteContact(handle));
            return DataStore.Delete<RegistrantContactDto>(contact.Id);
        }

        public ContactDto CopyContact(string registrantName, int ownerId, CopyContactDto inputDto, int apiUserId, long correlationId)
        {
            var contact = RegistrantContact(registrantName, inputDto.Handle);
            // The contact must be recorded under ExistingTldId. The copy gets a new handle under
            // NewTldId, and the original contact stays.
            if (contact.TldId != inputDto.ExistingTldId)
            {
                throw new SystemLevelException("The contact is not under TLD " + inputDto.ExistingTldId + ".", ErrorCodes.NotFound);
            }
            return CopyTo(contact.RegistrantId, Contact(contact.Handle), inputDto.NewTldId);
        }

        /// <summary>
        /// Whether the registrant has contacts under the TLD.
        /// </summary>
        public bool CheckRegistrantExistence(DomainRegistrantExistenceDto input, int ownerId, int apiUserId, long correlationId)
        {
            // True when at least one contact record of this registrant carries the TLD id.
            return DataStore.Find<RegistrantContactDto>(r => r.RegistrantId == DomainRegistrantsTransaction.Registrant(input.RegistrantId).Id
                                                            && r.TldId == input.TldId) != null;
        }

        public AuthInfoDto GetAuthInfo(int registeredDomainId, int ownerId, int apiUserId, long correlationId)
        {
            var domain = Domain(registeredDomainId, ownerId);
            // The record must belong to ownerId. The auth code comes from the domain info read
            // with the stored password.
            var info = DomainRegistry.Run(c => c.GetDomainInfo(domain.DomainName, false, domain.Password));
            return new AuthInfoDto { DomainName = domain.DomainName, AuthInfo = info.AuthInfo };
        }

        public AuthInfoDto ResetAuthInfo(int ownerId, int registeredDomainId, int apiUserId, long correlationId)
        {
            var domain = Domain(registeredDomainId, ownerId);
            // Only the domain name is passed, and the registry's answer is returned as it is. The
            // stored Password is left unchanged.
            return DomainRegistry.Run(c => c.GetAuthInfo(domain.DomainName));
        }

        public bool VerifyAuthInfo(int ownerId, int registeredDomainId, DomainAuthInfoDto input, int apiUserId, long correlationId)
        {
            // An exact, case-sensitive comparison with the registry's current code.
            return GetAuthInfo(registeredDomainId, ownerId, apiUserId, correlationId).AuthInfo == input.AuthInfo;
        }

        public bool CheckConnectivity(int apiUserId, long correlationId)
        {
            return DomainRegistry.Run(c => c.CheckConnectivity());
        }

        /// <summary>
        /// Moves the registrant's domains under the source TLD to the destination TLD, after the contacts of
        /// the first of them are copied there (a handle of several roles once; one copied there before is
        /// used as it is).
        /// </summary>
        public void MigrateDomains(int ownerId, int registrantId, MigrateDomainRegistrationResourcesDto input, int apiUserId, long correlationId)
        {
            // The destination TLD must belong to the registrant, and this is checked before
            // anything changes.
            DomainRegistrantsTransaction.Tld(registrantId, input.DestinationTldId);
            var domains = DataStore.Where<RegisteredDomainDto>(d => d.RegistrantId == registrantId && d.TldId == input.SourceTldId);
            // Handles already recorded under the destination TLD. The check below looks for copies
            // in the "<handle>-<tldId>" form.
            var copied = DataStore.Where<RegistrantContactDto>(r => r.RegistrantId == registrantId && r.TldId == input.DestinationTldId).Select(r => r.Handle).ToList();
            // Only the first domain's contacts are copied. Grouping by handle copies a handle that
            // holds several roles once. Example: roles "H1", "H1" and "H2" with destination 7 and
            // "H2-7" already recorded copy only "H1", to "H1-7". With no domains nothing is
            // copied.
            foreach (var contacts in domains.Take(1).SelectMany(d => GetRegistrantDetails(d, ownerId, apiUserId, correlationId).Groups)
                         .Select(p => (ContactDto)p.Resource[ProvisioningDefaultsConstants.RESOURCE_TYPE_CONTACT]).GroupBy(c => c.Handle)
                         .Where(c => !copied.Contains(c.Key + "-" + input.DestinationTldId)))
            {
                CopyTo(registrantId, contacts.First(), input.DestinationTldId);
            }
            // Every matching domain is moved to the destination TLD. The contact handles on the
            // domain records are left as they were.
            foreach (var domain in domains)
            {
                domain.TldId = input.DestinationTldId;
                DataStore.Update(domain);
            }
        }

        public string GetRegestrantName(int registrantId)
        {
            return DomainRegistrantsTransaction.Registrant(registrantId).Name;
        }

        public DomainDetailDto GetRegDomainRegistrants(int ownerId, int registrantId, int apiUserId, long correlationId)
        {
            return new DomainDetailDto { RegisteredDomains = DataStore.Where<RegisteredDomainDto>(d => d.RegistrantId == registrantId) };
        }

        public void TransferRegistrantDetails(string registrantName, int ownerId, object contact, int destinationTldId, int apiUserId, long correlationId)
        {
            // The contact is converted to the registry's contact type, then copied under the
            // registrant found by name.
            CopyTo(Registrant(registrantName).Id, ObjectUtil.ConvertTo<ContactDto>(contact), destinationTldId);
        }

        /// <summary>
        /// Moves the registrant's contact handles under the source TLD to the destination TLD.
        /// </summary>
        public void MigrateContacts(int ownerId, int registrantId, MigrateDomainRegistrationContactsDto input, int apiUserId, long correlationId)
        {
            DomainRegistrantsTransaction.Tld(registrantId, input.DestinationTldId);
            // Only the records are given the new TLD id. No registry call is made, and the handles
            // stay the same.
            foreach (var contact in DataStore.Where<RegistrantContactDto>(r => r.RegistrantId == registrantId && r.TldId == input.SourceTldId))
            {
                contact.TldId = input.DestinationTldId;
                DataStore.Update(contact);
            }
        }

        /// <summary>
        /// The registrant's contacts under the destination TLD get handles of their own there.
        /// </summary>
        public void TransferContacts(int ownerId, int registrantId, int destinationTldId, int apiUserId, long correlationId)
        {
            // Example: "H1" under TLD 7 is recreated at the registry as "H1-7" and recorded, then
            // the "H1" record is deleted. The "H1" contact itself stays at the registry.
            foreach (var contact in DataStore.Where<RegistrantContactDto>(r => r.RegistrantId == registrantId && r.TldId == destinationTldId))
            {
                CopyTo(registrantId, Contact(contact.Handle), destinationTldId);
                DataStore.Delete<RegistrantContactDto>(contact.Id);
            }
        }

        private static RegisteredDomainDto Domain(int registrationId, int? ownerId = null)
        {
            var domain = DataStore.Find<RegisteredDomainDto>(registrationId);
            // A null ownerId skips the owner check. A missing domain and another owner's domain
            // raise the same NotFound.
            if (domain == null || (ownerId != null && domain.OwnerId != ownerId))
            {
                throw new SystemLevelException("Registered domain not found.", ErrorCodes.NotFound);
            }
            return domain;
        }

        /// <summary>
        /// The registry's data of the domain with its sub-domains in the panel.
        /// </summary>
        private static DomainDetailDto Detail(RegisteredDomainDto domain)
        {
            var detail = ObjectUtil.ConvertTo<DomainDetailDto>(DomainRegistry.Run(c => c.GetDomainInfo(domain.DomainName, false, domain.Password)));
            // Sub-domains are panel records whose names end in "." plus this name. Example:
            // "example.com" matches "shop.example.com" but not "myexample.com".
            detail.RegisteredDomains = DataStore.Where<RegisteredDomainDto>(d => d.DomainName.EndsWith("." + domain.DomainName));
            return detail;
        }

        /// <summary>
        /// Gives the domain the handle in one contact role, at the registry and in the panel.
        /// </summary>
        private static DomainDetailDto SetContact(DomainContactDto input, string role)
        {
            var domain = Domain(input.DomainRegistrationId);
            var contacts = new DomainContactsDto { DomainName = domain.DomainName };
            // The same property, named by role, is set on the registry request and on the record.
            // The registry is updated first, then the record, and fresh detail is read back at the
            // end.
            typeof(DomainContactsDto).GetProperty(role).SetValue(contacts, input.Handle);
            typeof(RegisteredDomainDto).GetProperty(role).SetValue(domain, input.Handle);
            DomainRegistry.Run(c => c.UpdateDomainContacts(contacts));
            DataStore.Update(domain);
            return Detail(domain);
        }

        private static Models.DomainRegistrants.DomainRegistrantDto Registrant(string registrantName)
        {
            var registrant = DataStore.Find<Models.DomainRegistrants.DomainRegistrantDto>(r => r.Name == registrantName);
            // An unknown name becomes id 0, so the shared Registrant lookup raises its NotFound.
            return DomainRegistrantsTransaction.Registrant(registrant == null ? 0 : registrant.Id);
        }

        private static RegistrantContactDto RegistrantContact(string registrantName, string handle)
        {
            var registrant = Registrant(registrantName);
            // The handle must belong to this registrant, under any TLD.
            var contact = DataStore.Find<RegistrantContactDto>(r => r.RegistrantId == registrant.Id && r.Handle == handle);
            if (contact == null)
            {
                throw new SystemLevelException("Contact " + handle + " not found.", ErrorCodes.NotFound);
            }
            return contact;
        }

        private static ContactDto Contact(string handle)
        {
            return ObjectUtil.ConvertTo<ContactDto>(DomainRegistry.Run(c => c.GetContactInfo(handle)));
        }

        /// <summary>
        /// The contact made anew at the registry under a handle for the TLD, kept under that TLD.
        /// </summary>
        private static ContactDto CopyTo(int registrantId, ContactDto contact, int tldId)
        {
            // This changes the passed contact's Handle: "H1" with TLD 7 becomes "H1-7", and
            // copying that again to TLD 9 gives "H1-7-9".
            contact.Handle = contact.Handle + "-" + tldId;
            // Created at the registry first, then recorded under the registrant and TLD, then read
            // back from the registry.
            DomainRegistry.Run(c => c.CreateContact(contact));
            DataStore.Insert(new RegistrantContactDto { RegistrantId = registrantId, TldId = tldId, Handle = contact.Handle });
            return Contact(contact.Handle);
        }
    }
}

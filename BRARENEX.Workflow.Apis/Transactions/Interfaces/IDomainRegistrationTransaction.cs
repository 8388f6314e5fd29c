/*
 * Declares domain registration work: registering, adding, renewing and deleting domains, and
 * changing passwords, nameservers, lock status and auth info. It also covers managing a
 * registrant's contact handles and migrating domains and contacts. Almost every call carries a
 * long correlationId; only CreateGroup and GetRegestrantName do not.
 */
using System.Collections.Generic;
using BRARENEX.Provisioning.Endpoints.Contracts;
using BRARENEX.Workflow.Apis.Models.DomainRegistration;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using ZARegistry.Dtos;
using DomainContactDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainContactDto;
using DomainNameServersDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainNameServersDto;
using DomainRenewDto = BRARENEX.Workflow.Apis.Models.DomainRegistration.DomainRenewDto;
using ContactDto = BRARENEX.Provisioning.Dtos.Domains.Response.DomainContactDto;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Registered domains and their registrants' contact handles: the panel's records, and the
    /// registrar's work at the domain registry.
    /// </summary>
    public interface IDomainRegistrationTransaction
    {
        /// <summary>
        /// The listing takes a search DTO with no owner or user id beside it.
        /// </summary>
        List<RegisteredDomainDto> GetAllRegisteredDomains(RegisteredDomainSearchDto searchDto, long correlationId);
        bool CheckDomainAvailability(string domainName, int apiUserId, long correlationId);
        RegisteredDomainDto Register(RegisteredDomainDto input, int ownerId, long correlationId);
        RegisteredDomainDto GetRegisteredDomainDetails(int ownerId, int registrationId, int apiUserId, long correlationId);
        RegisteredDomainDto ChangePassword(DomainChangePasswordDto inputDto, int apiUserId, long correlationId);
        DomainDetailDto ChangeNameservers(DomainNameServersDto inputDto, int apiUserId, long correlationId);
        DomainLockDto ChangeDomainLockStatus(DomainLockStatusDto inputDto, int apiUserId, long correlationId);
        bool EmailEPPCode(int registrationId, int apiUserId, long correlationId);
        bool DeleteRegisteredDomain(int registrationId, int apiUserId, long correlationId);
        RegisteredDomainDto RenewDomain(DomainRenewDto inputDto, int ownerId, int apiUserId, long correlationId);
        DomainInfoDto GetWhoIsDetails(int registrationId, int apiUserId, long correlationId);
        long GetRegistrantIdFromRegiDomain(int ownerId, long correlationId);
        long GetAddedByAddedDateFromDomainReg(int ownerId, string registrantType, int registrantId, long correlationId);
        /// <summary>
        /// Builds a ResourceGroup from a name, an untyped parent and a list of policies.
        /// </summary>
        ResourceGroup CreateGroup(string groupName, object parent, List<ResourcePolicies> resourcePolicies, int apiUserId);
        /// <summary>
        /// GetRegistrantDetails is overloaded on its first argument: a ResourceGroup or a
        /// RegisteredDomainDto.
        /// </summary>
        ResourceGroup GetRegistrantDetails(ResourceGroup group, int ownerId, int apiUserId, long correlationId);
        ResourceGroup GetRegistrantDetails(RegisteredDomainDto domain, int ownerId, int apiUserId, long correlationId);
        RegisteredDomainDto AddDomain(AddRegisteredDomainDto input, int ownerId, int addedBy, long correlationId);
        /// <summary>
        /// The four contact-role calls share one signature, the contact input plus the acting user,
        /// and each answers with a DomainDetailDto.
        /// </summary>
        DomainDetailDto AdministrativeContact(DomainContactDto inputDto, int apiUserId, long correlationId);
        DomainDetailDto TechnicalContact(DomainContactDto inputDto, int apiUserId, long correlationId);
        DomainDetailDto RegistrantContact(DomainContactDto inputDto, int apiUserId, long correlationId);
        DomainDetailDto BillContact(DomainContactDto inputDto, int apiUserId, long correlationId);
        /// <summary>
        /// Contact calls name the registrant by registrantName and its owner; a single contact is
        /// picked by its handle.
        /// </summary>
        ContactDto CreateContact(string registrantName, int ownerId, DomainContactDto inputDto, int apiUserId, long correlationId);
        ContactDto UpdateContact(string registrantName, int ownerId, DomainContactDto inputDto, int apiUserId, long correlationId);
        List<RegistrantContactDto> GetAllContacts(string registrantName, int ownerId, DomainContactSearchDto input, int apiUserId, long correlationId);
        List<ContactDto> GetAllContactsWithDetails(string registrantName, int ownerId, DomainContactSearchDto searchDto, int apiUserId, long correlationId);
        ContactDto GetContactsDetails(string registrantName, string handle, int ownerId, int apiUserId, long correlationId);
        /// <summary>
        /// Unlike the other single-contact calls, delete also takes a DomainContactSearchDto.
        /// </summary>
        bool DeleteContact(string registrantName, string handle, int ownerId, DomainContactSearchDto searchDto, int apiUserId, long correlationId);
        ContactDto CopyContact(string registrantName, int ownerId, CopyContactDto inputDto, int apiUserId, long correlationId);
        bool CheckRegistrantExistence(DomainRegistrantExistenceDto input, int ownerId, int apiUserId, long correlationId);
        /// <summary>
        /// Watch the argument order: GetAuthInfo takes the domain id before ownerId, while
        /// ResetAuthInfo and VerifyAuthInfo take ownerId first. Both are ints, so a swap still
        /// compiles.
        /// </summary>
        AuthInfoDto GetAuthInfo(int registeredDomainId, int ownerId, int apiUserId, long correlationId);
        AuthInfoDto ResetAuthInfo(int ownerId, int registeredDomainId, int apiUserId, long correlationId);
        bool VerifyAuthInfo(int ownerId, int registeredDomainId, DomainAuthInfoDto input, int apiUserId, long correlationId);
        bool CheckConnectivity(int apiUserId, long correlationId);
        /// <summary>
        /// MigrateDomains and MigrateContacts take input DTOs, while TransferContacts and
        /// TransferRegistrantDetails take a destinationTldId instead.
        /// </summary>
        void MigrateDomains(int ownerId, int registrantId, MigrateDomainRegistrationResourcesDto input, int apiUserId, long correlationId);
        string GetRegestrantName(int registrantId);
        DomainDetailDto GetRegDomainRegistrants(int ownerId, int registrantId, int apiUserId, long correlationId);
        /// <summary>
        /// The contact is passed as object, so its type is not checked at compile time.
        /// </summary>
        void TransferRegistrantDetails(string registrantName, int ownerId, object contact, int destinationTldId, int apiUserId, long correlationId);
        void MigrateContacts(int ownerId, int registrantId, MigrateDomainRegistrationContactsDto input, int apiUserId, long correlationId);
        void TransferContacts(int ownerId, int registrantId, int destinationTldId, int apiUserId, long correlationId);
    }
}

/*
 * Declares the operations a registry client exposes, taking and returning types from
 * ZARegistry.Dtos; most methods report their outcome as a bool, with a settable ErrorMsg string
 * alongside.
 */
using ZARegistry.Dtos;
namespace ZARegistry.Interfaces
{
    public interface IZARegistryClient
    {
        string ErrorMsg
        {
            get;
            set;
        }
        /// <summary>
        /// An implementation must assign the out service on every normal return path, true or
        /// false.
        /// </summary>
        bool Login(out EppLib.Service service);
        bool CheckConnectivity();
        bool CheckDomainAvailability(string domainName);
        bool RegisterDomain(RegisterDomainDto input);
        /// <summary>
        /// Callers that omit the optional arguments get getContactInfo false and an empty password.
        /// </summary>
        DomainInfoDto GetDomainInfo(string domainName, bool getContactInfo = false, string password = "");
        bool UpdateDomainContacts(DomainContactsDto input);
        DomainLockDto GetDomainLockStatus(string domainName);
        bool SetDomainLockStatus(DomainLockDto input);
        bool RenewDomain(DomainRenewDto input);
        bool UpdateDomainNameServers(DomainNameServersDto input);
        /// <summary>
        /// Reuses RegisterDomain's input type plus a separate authInfo string, returning a result
        /// object rather than a bool.
        /// </summary>
        DomainTransferResultDto TransferDomain(RegisterDomainDto input, string authInfo);
        AuthInfoDto GetAuthInfo(string domainName, string authInfo = null);
        bool CreateContact(DomainContactDto input);
        bool UpdateContact(DomainContactDto input);
        DomainContactDto GetContactInfo(string contactId);
        bool DeleteContact(string contactId);
    }
}

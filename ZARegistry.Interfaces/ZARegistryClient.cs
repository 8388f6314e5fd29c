/*
 * Talks to a domain registry over EPP through EppLib's Service, with one session per client that
 * is opened when first needed. Every operation goes through Send, which clears ErrorMsg and logs
 * in when there is no session yet. Send then merges the call's data objects into one parameter set
 * with the object's Identity, executes the command, and treats a result code of 2000 or above as a
 * refusal. Read maps the first data record of an accepted answer onto a DTO. Several domain
 * operations first run checks as further commands, so ErrorMsg after a call reflects the last
 * command sent.
 */
using System;
using System.Linq;
using EppLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZARegistry.Dtos;

namespace ZARegistry.Interfaces
{
    /// <summary>
    /// The registrar's EPP client of a domain registry: it logs in with the registrar's account on
    /// first use and sends each operation as EPP commands of that session. A refusal leaves the
    /// registry's code and message in ErrorMsg, e.g. "2303 ...": no such object, "2302 ...": taken.
    /// </summary>
    public class ZARegistryClient : IZARegistryClient
    {
        /// <summary>
        /// Shared by all instances; it leaves null properties out, so a DTO's unset fields neither
        /// reach the registry nor overwrite values merged from an earlier data object.
        /// </summary>
        private static readonly JsonSerializer NonNull = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
        private readonly string _address;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// The logged-in session: null until a Login succeeds, then reused by every Send.
        /// </summary>
        private Service _service;

        /// <summary>
        /// Only stores the account; no connection is made until the first command or an explicit
        /// Login.
        /// </summary>
        public ZARegistryClient(string address, string userName, string password)
        {
            _address = address;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Set by every Send, which clears it first, and by the checks in the public methods; read
        /// it straight after a false or null result.
        /// </summary>
        public string ErrorMsg
        {
            get;
            set;
        }

        public bool Login(out Service service)
        {
            // Each Login opens a new Service and, on success, replaces the current session.
            service = new Service(_address);
            var answer = service.Execute("registrar:info", new { Identity = _userName, Password = _password });
            // Login fails when the command is refused or when the password in the first returned
            // record differs from the stored one; with no message from the registry the text ends
            // in "wrong password".
            if (answer.Code >= 2000 || (string)JObject.FromObject(answer.Data[0])["Password"] != _password)
            {
                ErrorMsg = "2200 Authentication error: " + (answer.Message ?? "wrong password");
                // Clearing the out value means no half-made session leaves a failed login.
                service = null;
                return false;
            }
            _service = service;
            return true;
        }

        public bool CheckConnectivity()
        {
            // Unlike the other calls, this always logs in again, even with an open session.
            Service service;
            return Login(out service);
        }

        public bool CheckDomainAvailability(string domainName)
        {
            // There are three outcomes. An answer means the domain exists: false, with ErrorMsg
            // null. A refusal other than 2303, such as a failed login, gives false and keeps that
            // refusal. Only 2303 means free, and it clears ErrorMsg. The || stops before ErrorMsg
            // is read when Send answered.
            if (Send("domain:info", domainName) != null || !ErrorMsg.StartsWith("2303"))
            {
                return false;
            }
            ErrorMsg = null;
            return true;
        }

        /// <summary>
        /// The domain must be free and its contacts known to the registry; it runs Period years.
        /// </summary>
        public bool RegisterDomain(RegisterDomainDto input)
        {
            if (!CheckDomainAvailability(input.DomainName))
            {
                // A taken domain leaves ErrorMsg null, so ?? supplies the 2302 text; any other
                // refusal keeps its own message.
                ErrorMsg = ErrorMsg ?? "2302 Object exists: " + input.DomainName;
                return false;
            }
            // Contacts are checked before the create. The create's data is input merged with the
            // anonymous object, whose AuthInfo, ExpiryDate and IsLocked replace same-named values
            // from input. ExpiryDate is today's UTC date plus Period years: Period 2 gives the
            // same day two years on.
            return ContactsExist(input.RegistrantHandle, input.AdminHandle, input.TechHandle, input.BillingHandle)
                   && Send("domain:create", input.DomainName, input,
                       new { AuthInfo = input.Password, ExpiryDate = DateTime.UtcNow.Date.AddYears(input.Period), IsLocked = false }) != null;
        }

        public DomainInfoDto GetDomainInfo(string domainName, bool getContactInfo = false, string password = "")
        {
            // The password goes as AuthInfo; Send drops it only when it is null.
            var info = Read<DomainInfoDto>("domain:info", domainName, new { AuthInfo = password });
            if (info != null && getContactInfo)
            {
                // Each distinct non-null handle is looked up once; a refused lookup puts null into
                // Contacts, and ErrorMsg ends as that of the last lookup.
                info.Contacts = new[] { info.RegistrantHandle, info.AdminHandle, info.TechHandle, info.BillingHandle }
                    .Where(h => h != null).Distinct().Select(GetContactInfo).ToList();
            }
            return info;
        }

        public bool UpdateDomainContacts(DomainContactsDto input)
        {
            // Null handles are neither checked nor sent; only the four handles are copied into a
            // fresh object, so nothing else from input is sent, and the domain goes as Identity.
            return ContactsExist(input.RegistrantHandle, input.AdminHandle, input.TechHandle, input.BillingHandle)
                   && Send("domain:update", input.DomainName, new DomainContactsDto
                   {
                       RegistrantHandle = input.RegistrantHandle, AdminHandle = input.AdminHandle,
                       TechHandle = input.TechHandle, BillingHandle = input.BillingHandle
                   }) != null;
        }

        public DomainLockDto GetDomainLockStatus(string domainName)
        {
            // Reads the same domain:info record as GetDomainInfo, mapped onto DomainLockDto.
            return Read<DomainLockDto>("domain:info", domainName);
        }

        public bool SetDomainLockStatus(DomainLockDto input)
        {
            // Only IsLocked is sent; a bool is never null, so it is always included.
            return Send("domain:update", input.DomainName, new { input.IsLocked }) != null;
        }

        public bool RenewDomain(DomainRenewDto input)
        {
            var info = GetDomainInfo(input.DomainName);
            // The new expiry counts from the current one, or from today's UTC date when there is
            // none: an expiry one year ahead renewed with Period 1 ends two years ahead. If the
            // lookup is refused, its ErrorMsg stays and no renew is sent.
            return info != null && Send("domain:renew", input.DomainName,
                       new { ExpiryDate = (info.ExpiryDate ?? DateTime.UtcNow.Date).AddYears(input.Period) }) != null;
        }

        public bool UpdateDomainNameServers(DomainNameServersDto input)
        {
            // Only the name server list is sent; a null list drops out, leaving just Identity.
            return Send("domain:update", input.DomainName, new { input.NameServers }) != null;
        }

        /// <summary>
        /// Requests the domain for this registrar; the registry takes only the domain's own auth info
        /// and transfers no locked domain.
        /// </summary>
        public DomainTransferResultDto TransferDomain(RegisterDomainDto input, string authInfo)
        {
            var info = GetDomainInfo(input.DomainName);
            // The lock is checked before the auth info, so a locked domain reports 2304 even with
            // a wrong code; a refused lookup returns null with that lookup's ErrorMsg.
            if (info != null && info.IsLocked)
            {
                ErrorMsg = "2304 Object status prohibits operation: " + input.DomainName + " is locked";
                return null;
            }
            // The comparison is exact, ordinal and case-sensitive.
            if (info != null && info.AuthInfo != authInfo)
            {
                ErrorMsg = "2202 Invalid authorization information for " + input.DomainName;
                return null;
            }
            // Only the domain name is used from input; the request goes as pending under this
            // registrar's user name, and the answer's first record becomes the result.
            return info == null ? null : Read<DomainTransferResultDto>("domain:transfer", input.DomainName,
                new { TransferStatus = "pending", TransferRequestedBy = _userName });
        }

        /// <summary>
        /// Gives the domain the auth info code, or a new one, and answers it.
        /// </summary>
        public AuthInfoDto GetAuthInfo(string domainName, string authInfo = null)
        {
            // A new code is the first 12 of the 32 hexadecimal digits a Guid prints in "N" format;
            // the registry's answer is what is returned, or null on refusal.
            return Read<AuthInfoDto>("domain:update", domainName, new { AuthInfo = authInfo ?? Guid.NewGuid().ToString("N").Substring(0, 12) });
        }

        public bool CreateContact(DomainContactDto input)
        {
            // An answer to contact:info means the handle is taken; any refusal, not only 2303,
            // lets creation go ahead, where a second refusal such as a failed login returns false.
            if (Send("contact:info", input.Handle) != null)
            {
                ErrorMsg = "2302 Object exists: " + input.Handle;
                return false;
            }
            // The contact is sent as a fresh copy made through JSON, and Send drops its null
            // fields.
            return Send("contact:create", input.Handle, JObject.FromObject(input).ToObject<DomainContactDto>()) != null;
        }

        public bool UpdateContact(DomainContactDto input)
        {
            // Unlike CreateContact, no contact:info check comes before the update.
            return Send("contact:update", input.Handle, JObject.FromObject(input).ToObject<DomainContactDto>()) != null;
        }

        public DomainContactDto GetContactInfo(string contactId)
        {
            return Read<DomainContactDto>("contact:info", contactId);
        }

        public bool DeleteContact(string contactId)
        {
            return Send("contact:delete", contactId) != null;
        }

        private bool ContactsExist(params string[] handles)
        {
            // Sends one contact:info per non-null handle and stops at the first refusal, whose
            // code stays in ErrorMsg; a repeated handle is queried again, and all-null handles
            // pass with no command sent and no login.
            return handles.Where(h => h != null).All(h => Send("contact:info", h) != null);
        }

        private T Read<T>(string command, string identity, params object[] data)
        {
            var answer = Send(command, identity, data);
            // Accepted answers are mapped from their first data record; a refusal gives
            // default(T), which is null for the DTO types used here.
            return answer == null ? default(T) : JObject.FromObject(answer.Data[0]).ToObject<T>();
        }

        /// <summary>
        /// Sends the command for the object with the data's non-null values; null when refused.
        /// </summary>
        private EppResponse Send(string command, string identity, params object[] data)
        {
            // Clearing first means ErrorMsg always describes the latest command, and an accepted
            // command leaves it null.
            ErrorMsg = null;
            // Login writes straight into _service; on failure it stays null, ErrorMsg holds the
            // 2200 text, and the next call tries again.
            if (_service == null && !Login(out _service))
            {
                return null;
            }
            var parameters = new JObject();
            foreach (var part in data)
            {
                // Parts merge in order, later non-null values replacing earlier ones of the same
                // name.
                parameters.Merge(JObject.FromObject(part, NonNull));
            }
            // Identity is set last, so it overrides any Identity property in the data.
            parameters["Identity"] = identity;
            var answer = _service.Execute(command, parameters);
            if (answer.Code >= 2000)
            {
                // A missing object, for example, gives 2303 followed by a space and the registry's
                // message.
                ErrorMsg = answer.Code + " " + answer.Message;
                return null;
            }
            return answer;
        }
    }
}

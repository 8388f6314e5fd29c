/*
 * Gives one generic create, read, update and delete for one kind of Skype server object; each
 * small subclass fixes the kind by its cmdlet noun and naming property. DTOs travel as JSON-shaped
 * dictionaries: Send turns a DTO into cmdlet parameters, and Read turns each returned object back
 * into a DTO, both through Identity. Every call first checks that the server role id is the Skype
 * role. Add, Update and Delete also look the object up by Identity first. Nothing is stored in the
 * panel.
 */
using System.Collections.Generic;
using System.Linq;
using BRARENEX.Workflow.Apis.Exceptions;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.Skype;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using Newtonsoft.Json.Linq;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The objects of one kind on the Skype server, by their noun ("CsVoicePolicy") and the property
    /// that names them; their Identity there is the kind and the name ("VoicePolicy:Sales"), so that
    /// objects of two kinds with one name stay apart. The DTO's other properties are their parameters.
    /// </summary>
    public abstract class SkypePolicyTransaction<T> : ISkypePolicyTransaction<T> where T : SkypeServerObjectDto
    {
        /// <summary>
        /// The cmdlet noun, written as Cs followed by the kind; each verb is put in front of it.
        /// </summary>
        private readonly string _noun;
        /// <summary>
        /// The DTO property that holds the object's name; it is swapped for Identity on the way to
        /// the server and back again on return.
        /// </summary>
        private readonly string _key;

        protected SkypePolicyTransaction(string noun, string key = "Name")
        {
            _noun = noun;
            _key = key;
        }

        public List<T> List(int serverRoleId)
        {
            SkypeServerTransaction.CheckRole(serverRoleId);
            // Each object is given the caller's serverRoleId, since the server does not return
            // one.
            return SkypeServerTransaction.Run("Get-" + _noun, new { }).Select(o => Read(o, serverRoleId)).ToList();
        }

        public T Add(T dto)
        {
            // The name is read before the role check, so a DTO with no name fails with InvalidData
            // first.
            var name = Name(dto);
            SkypeServerTransaction.CheckRole(dto.ServerRoleId);
            // Find lists every object of the noun and compares Identity exactly.
            if (SkypeServerTransaction.Find(_noun, Identity(name)) != null)
            {
                throw new SystemLevelException(name + " is on the server already.", ErrorCodes.AlreadyExist);
            }
            return Send("New-", dto);
        }

        public T Update(T dto)
        {
            // The object must already exist; Set- then receives every DTO property as a parameter.
            Existing(dto.ServerRoleId, Name(dto));
            return Send("Set-", dto);
        }

        public void Delete(int serverRoleId, string name)
        {
            Existing(serverRoleId, name);
            SkypeServerTransaction.Run("Remove-" + _noun, new { Identity = Identity(name) });
        }

        private string Name(T dto)
        {
            // Reads the name through the DTO's JSON form, so _key must match the serialized
            // property name; a null DTO or an empty name is refused.
            var name = dto == null ? null : (string)JObject.FromObject(dto)[_key];
            if (string.IsNullOrEmpty(name))
            {
                throw new SystemLevelException("The " + _key + " is required.", ErrorCodes.InvalidData);
            }
            return name;
        }

        private void Existing(int serverRoleId, string name)
        {
            SkypeServerTransaction.CheckRole(serverRoleId);
            ExceptionFactory.ThrowIfNull(SkypeServerTransaction.Find(_noun, Identity(name)), name + " is not on the server.");
        }

        private T Send(string verb, T dto)
        {
            // ServerRoleId is the panel's own field and not a cmdlet parameter, so it is removed.
            var values = JObject.FromObject(dto);
            values.Remove("ServerRoleId");
            // The name is sent as Identity, and its own property is dropped. Example: the noun
            // CsVoicePolicy and the name Sales give Identity VoicePolicy:Sales.
            values["Identity"] = Identity((string)values[_key]);
            values.Remove(_key);
            // Single needs exactly one returned object and throws otherwise.
            return Read(SkypeServerTransaction.Run(verb + _noun, values.ToObject<Dictionary<string, object>>()).Single(), dto.ServerRoleId);
        }

        private string Identity(string name)
        {
            // Drops the first two letters of the noun, so the noun must be at least two characters
            // long.
            return _noun.Substring(2) + ":" + name;
        }

        private T Read(Dictionary<string, object> found, int serverRoleId)
        {
            var values = JObject.FromObject(found);
            // Cuts the Identity("") prefix back off. Example: VoicePolicy:Sales minus the
            // 12-character VoicePolicy: leaves Sales. Every returned Identity is assumed to start
            // with that prefix.
            values[_key] = ((string)values["Identity"]).Substring(Identity("").Length);
            var item = values.ToObject<T>();
            item.ServerRoleId = serverRoleId;
            return item;
        }
    }

    /// <summary>
    /// Federated domains are named by DomainName, so their Identity is AllowedDomain: followed by
    /// the domain name.
    /// </summary>
    public class SkypeFederatedDomainTransaction : SkypePolicyTransaction<SkypeFederatedDomainDto>, ISkypeFederatedDomainTransaction
    {
        public SkypeFederatedDomainTransaction()
            : base("CsAllowedDomain", "DomainName")
        {
        }
    }

    /// <summary>
    /// XMPP partners are also named by DomainName, with Identity XmppAllowedPartner: followed by
    /// the domain name.
    /// </summary>
    public class SkypeXmppFederatedPartnerTransaction : SkypePolicyTransaction<SkypeXmppFederatedPartnerDto>, ISkypeXmppFederatedPartnerTransaction
    {
        public SkypeXmppFederatedPartnerTransaction()
            : base("CsXmppAllowedPartner", "DomainName")
        {
        }
    }

    /// <summary>
    /// This and the remaining subclasses keep the default Name key, so the noun alone sets the
    /// Identity prefix, such as DialPlan: here.
    /// </summary>
    public class SkypeDialPlanPolicyTransaction : SkypePolicyTransaction<SkypeDialPlanPolicyDto>, ISkypeDialPlanPolicyTransaction
    {
        public SkypeDialPlanPolicyTransaction()
            : base("CsDialPlan")
        {
        }
    }

    public class SkypeVoicePolicyTransaction : SkypePolicyTransaction<VoicePolicyDto>, ISkypeVoicePolicyTransaction
    {
        public SkypeVoicePolicyTransaction()
            : base("CsVoicePolicy")
        {
        }
    }

    public class SkypePersistanChatPolicyTransaction : SkypePolicyTransaction<PersistentChatPolicyDto>, ISkypePersistanChatPolicyTransaction
    {
        public SkypePersistanChatPolicyTransaction()
            : base("CsPersistentChatPolicy")
        {
        }
    }

    public class SkypeMobilityPolicyTransaction : SkypePolicyTransaction<MobilityPolicyDto>, ISkypeMobilityPolicyTransaction
    {
        public SkypeMobilityPolicyTransaction()
            : base("CsMobilityPolicy")
        {
        }
    }

    public class SkypePinPolicyTransaction : SkypePolicyTransaction<PinPolicyDto>, ISkypePinPolicyTransaction
    {
        public SkypePinPolicyTransaction()
            : base("CsPinPolicy")
        {
        }
    }

    public class SkypeLocationPolicyTransaction : SkypePolicyTransaction<LocationPolicyDto>, ISkypeLocationPolicyTransaction
    {
        public SkypeLocationPolicyTransaction()
            : base("CsLocationPolicy")
        {
        }
    }

    public class SkypeExternalAccessPolicyTransaction : SkypePolicyTransaction<ExternalAccessPolicyDto>, ISkypeExternalAccessPolicyTransaction
    {
        public SkypeExternalAccessPolicyTransaction()
            : base("CsExternalAccessPolicy")
        {
        }
    }

    public class SkypeArchivingPolicyTransaction : SkypePolicyTransaction<ArchivingPolicyDto>, ISkypeArchivingPolicyTransaction
    {
        public SkypeArchivingPolicyTransaction()
            : base("CsArchivingPolicy")
        {
        }
    }

    public class SkypeConferencingPolicyTransaction : SkypePolicyTransaction<ConferencingPolicyDto>, ISkypeConferencingPolicyTransaction
    {
        public SkypeConferencingPolicyTransaction()
            : base("CsConferencingPolicy")
        {
        }
    }

    public class SkypeMeetingConfigurationTransaction : SkypePolicyTransaction<MeetingConfigurationDto>, ISkypeMeetingConfigurationTransaction
    {
        public SkypeMeetingConfigurationTransaction()
            : base("CsMeetingConfiguration")
        {
        }
    }
}

/*
 * Gives each Skype policy kind its own interface by closing the generic ISkypePolicyTransaction
 * over that kind's DTO. None adds members, so every kind has the same operations and differs only
 * in its DTO type. A class serving one kind implements the matching interface, and callers can ask
 * for one kind by its interface type.
 */
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISkypeFederatedDomainTransaction : ISkypePolicyTransaction<SkypeFederatedDomainDto>
    {
    }

    public interface ISkypeXmppFederatedPartnerTransaction : ISkypePolicyTransaction<SkypeXmppFederatedPartnerDto>
    {
    }

    public interface ISkypeDialPlanPolicyTransaction : ISkypePolicyTransaction<SkypeDialPlanPolicyDto>
    {
    }

    public interface ISkypeVoicePolicyTransaction : ISkypePolicyTransaction<VoicePolicyDto>
    {
    }

    public interface ISkypePersistanChatPolicyTransaction : ISkypePolicyTransaction<PersistentChatPolicyDto>
    {
    }

    public interface ISkypeMobilityPolicyTransaction : ISkypePolicyTransaction<MobilityPolicyDto>
    {
    }

    public interface ISkypePinPolicyTransaction : ISkypePolicyTransaction<PinPolicyDto>
    {
    }

    public interface ISkypeLocationPolicyTransaction : ISkypePolicyTransaction<LocationPolicyDto>
    {
    }

    public interface ISkypeExternalAccessPolicyTransaction : ISkypePolicyTransaction<ExternalAccessPolicyDto>
    {
    }

    public interface ISkypeArchivingPolicyTransaction : ISkypePolicyTransaction<ArchivingPolicyDto>
    {
    }

    public interface ISkypeConferencingPolicyTransaction : ISkypePolicyTransaction<ConferencingPolicyDto>
    {
    }

    /// <summary>
    /// Meeting configuration goes through the same generic contract as the policies above.
    /// </summary>
    public interface ISkypeMeetingConfigurationTransaction : ISkypePolicyTransaction<MeetingConfigurationDto>
    {
    }
}

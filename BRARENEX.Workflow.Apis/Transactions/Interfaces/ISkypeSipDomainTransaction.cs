using BRARENEX.Workflow.Apis.Models.Organization;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Models.Skype;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISkypeSipDomainTransaction
    {
        OrganizationDto ImportSkypeSipDomain(ImportSkypeOrganizationDto input);

        /// <summary>
        /// The Skype users the registrar pool (given to a panel user) still has room for.
        /// </summary>
        int CheckBulkSkypeUsersServerLimitation(int poolId);

        /// <summary>
        /// Adds a further SIP domain to a Skype organization, within the SIP domains its owner is allowed.
        /// </summary>
        SkypeSipDomainDto AddSkypeSipDomain(SkypeSipDomainDto input);
        PagedResultDto<SkypeSipDomainDto> ListSipDomains(SkypeSipDomainSearchDto searchDetails);
        SkypeSipDomainDto GetSipDomainDetails(int sipDomainId);
        void DeleteSipDomain(int sipDomainId);
    }
}

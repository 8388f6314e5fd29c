using BRARENEX.Workflow.Apis.Models.Organization;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ISkypeSipDomainTransaction
    {
        OrganizationDto ImportSkypeSipDomain(ImportSkypeOrganizationDto input);
    }
}

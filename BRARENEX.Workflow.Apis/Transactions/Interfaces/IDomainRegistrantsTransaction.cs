using BRARENEX.Workflow.Apis.Models.DomainRegistrants;
using BRARENEX.Workflow.Data.Models;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IDomainRegistrantsTransaction
    {
        /// <summary>
        /// The registrant's owner; 0 for no registrant, or NotFound when the registrant is required.
        /// </summary>
        int GetOwnerId(int registrantId, bool required = false);
        void SetAddVerificationStatus(int registrantId);
        DomainRegistrantDto GetRegistrant(int registrantId);
        bool MigrateDomainRegistrationResources(int registrantId, string registrantName, int newOwnerId, int apiUserId);
        void UpdateStatus(int registrantId, DomainRegistrantStatus status);
    }
}

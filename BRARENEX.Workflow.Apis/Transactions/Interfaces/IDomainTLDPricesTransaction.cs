/*
 * Declares the TLD price lookup: a query with skip, take and ordering for a user, an optional
 * owner and a registrant, returned wrapped in a ProcessResult.
 */
using BRARENEX.Workflow.Apis.Models;
using BRARENEX.Workflow.Apis.Models.DomainTLDs;
using BRARENEX.Workflow.Apis.Models.Shared;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IDomainTLDPricesTransaction
    {
        ProcessResult<JsonResultDto<DomainTLDPriceDto>> GetTLDPrices(int userId, int? ownerId, int registrantId, string query, int skip, int take, string orderBy, string orderDirection);
    }
}

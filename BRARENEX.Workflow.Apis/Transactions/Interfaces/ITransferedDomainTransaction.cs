/*
 * Declares listing, counting, adding, deleting and reading domain transfer requests, each for the
 * given apiUserId.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.TransferedDomain;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// The caller's requests to transfer domains in.
    /// </summary>
    public interface ITransferedDomainTransaction
    {
        List<TransferedDomainDto> GetAllTransferDomain(TransferedDomainSearchDto searchDto, int apiUserId);
        /// <summary>
        /// The count takes a bare keyword, while the listing takes a whole
        /// TransferedDomainSearchDto.
        /// </summary>
        int GetAllTransferDomainCount(string searchKeyword, int apiUserId);
        TransferedDomainDto AddTransferDomain(TransferedDomainDto input, int apiUserId);
        bool DeleteTransferedDomain(int domainId, int apiUserId);
        TransferedDomainDto GetTransferedDomainDetails(int domainId, int apiUserId);
    }
}

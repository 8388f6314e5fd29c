/*
 * Records a caller's domain transfer requests. Each new request is first sent to the domain
 * registry, and the status the registry answers is stored with the caller as requester and the
 * current UTC time. Listing, counting, reading and deleting only touch rows whose RequestedBy is
 * the calling user. Listing and counting share one search, so a page and its total agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.TransferedDomain;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using ZARegistry.Dtos;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// The caller's transfer requests: each is requested at the domain registry and kept with the status it answered.
    /// </summary>
    public class TransferedDomainTransaction : ITransferedDomainTransaction
    {
        public List<TransferedDomainDto> GetAllTransferDomain(TransferedDomainSearchDto searchDto, int apiUserId)
        {
            // Page is applied after Search has sorted, so each page keeps the newest-first order.
            return Search(searchDto.SearchKeyword, apiUserId).Page(searchDto.PageNo, searchDto.PageSize);
        }

        public int GetAllTransferDomainCount(string searchKeyword, int apiUserId)
        {
            return Search(searchKeyword, apiUserId).Count;
        }

        public TransferedDomainDto AddTransferDomain(TransferedDomainDto input, int apiUserId)
        {
            // The registry is called before anything is stored, so the saved status is the one the
            // registry answered for this name and auth code.
            input.TransferStatus = DomainRegistry.Run(c => c.TransferDomain(new RegisterDomainDto { DomainName = input.DomainName }, input.AuthCode)).TransferStatus;
            input.RequestedBy = apiUserId;
            input.RequestDate = DateTime.UtcNow;
            return DataStore.Insert(input);
        }

        public bool DeleteTransferedDomain(int domainId, int apiUserId)
        {
            // A request of another user is not deleted and gives false, the same as an unknown id.
            return DataStore.Delete<TransferedDomainDto>(d => d.Id == domainId && d.RequestedBy == apiUserId) > 0;
        }

        public TransferedDomainDto GetTransferedDomainDetails(int domainId, int apiUserId)
        {
            var transfer = DataStore.Find<TransferedDomainDto>(d => d.Id == domainId && d.RequestedBy == apiUserId);
            if (transfer == null)
            {
                throw new SystemLevelException("Transfer request not found.", ErrorCodes.NotFound);
            }
            return transfer;
        }

        private static List<TransferedDomainDto> Search(string searchKeyword, int apiUserId)
        {
            return DataStore.Where<TransferedDomainDto>(d => d.RequestedBy == apiUserId && d.DomainName.Matches(searchKeyword))
                .OrderByDescending(d => d.RequestDate).ToList();
        }
    }
}

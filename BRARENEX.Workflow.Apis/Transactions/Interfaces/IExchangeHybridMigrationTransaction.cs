/*
 * Declares the hybrid migration steps. Endpoints are created and listed. Batches are created,
 * listed, started, completed and removed. A batch's users are listed or removed one at a time.
 */
using System.Collections.Generic;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Wrappers;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    /// <summary>
    /// Moving an organization's mailboxes from the Exchange server to Office 365.
    /// </summary>
    public interface IExchangeHybridMigrationTransaction
    {
        ResponseDto CreateMigrationEndpoint(ExchangeMigrationEndpointDto input);
        List<ExchangeMigrationEndpointDto> GetAllMigrationEndpoints(ExchangeMigrationEndpointSearchDto searchDto);
        ResponseDto CreateMigrationBatch(NewMigrationBatchDto input);
        List<ExchangeMigrationBatchDto> GetMigrationBatches(MigrationBatchOpsDto input);
        ResponseDto StartMigrationBatch(MigrationBatchOpsDto input);
        ResponseDto CompleteMigrationBatch(MigrationBatchOpsDto input);
        /// <summary>
        /// The batch name is passed as its own argument beside the MigrationBatchOpsDto, as the
        /// user name is in RemoveMigrationBatchUser.
        /// </summary>
        ResponseDto RemoveMigrationBatch(string batchName, MigrationBatchOpsDto input);
        List<string> GetMigrationUsers(MigrationBatchOpsDto input);
        ResponseDto RemoveMigrationBatchUser(string userName, MigrationBatchUserDeletionDto input);
    }
}

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IExchangePstFileTransaction
    {
        /// <summary>
        /// Disables the operation (a master or parent of the queued operation) so that a new PST
        /// request replaces it.
        /// </summary>
        void SetOperationDisabled(int queuedOperationId, int operationId);
    }
}

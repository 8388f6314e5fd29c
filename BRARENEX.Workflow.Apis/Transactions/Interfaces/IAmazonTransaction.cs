using BRARENEX.Workflow.Apis.Results.Exceptions;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface IAmazonTransaction
    {
        /// <summary>
        /// The registrant's Amazon account as AWS reports it, read with the keys; from the cache
        /// unless ignoreCache.
        /// </summary>
        LoadResult Load(int registrantId, string amazonAccount, string amazonKey, string amazonSecret, bool ignoreCache);
    }
}

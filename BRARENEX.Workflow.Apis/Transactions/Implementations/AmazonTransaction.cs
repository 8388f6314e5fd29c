/*
 * Checks that a registrant exists, then fetches an Amazon account's attributes from the AWS server
 * or from a static cache. The caller is accepted only when the given access and secret keys equal
 * the ones the account holds. Failures come back as LoadResult values with an error code, not as
 * exceptions.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.DomainRegistrants;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Results.Exceptions;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Amazon accounts as the AWS server reports them, kept in a cache per registrant and account.
    /// </summary>
    public class AmazonTransaction : IAmazonTransaction
    {
        /// <summary>
        /// The cache is static, so every instance shares it. An entry is replaced only by a load
        /// with ignoreCache and is never removed here.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, object>> Cache = new ConcurrentDictionary<string, Dictionary<string, object>>();

        public LoadResult Load(int registrantId, string amazonAccount, string amazonKey, string amazonSecret, bool ignoreCache)
        {
            if (DataStore.Find<DomainRegistrantDto>(registrantId) == null)
            {
                return Failed(ErrorCodes.NotFound, "Registrant not found.");
            }
            // The key joins registrant id and account with a slash: 42 and "prod" give "42/prod".
            var key = registrantId + "/" + amazonAccount;
            Dictionary<string, object> account;
            if (ignoreCache || !Cache.TryGetValue(key, out account))
            {
                try
                {
                    account = ManagedServers.Run(ManagedServers.Aws, "Get-EC2AccountAttribute", new { Identity = amazonAccount }).Single();
                }
                catch (SystemLevelException e)
                {
                    // Only SystemLevelException becomes a failed result; an exception from
                    // Single() on zero or several results is not caught.
                    return Failed(e.ErrorCode, e.Message);
                }
                Cache[key] = account;
            }
            object accessKey, secretKey;
            // The keys are compared exactly, case included. A cached account is reused even when
            // the keys do not match it.
            if (!account.TryGetValue("AccessKey", out accessKey) || !account.TryGetValue("SecretKey", out secretKey)
                || (string)accessKey != amazonKey || (string)secretKey != amazonSecret)
            {
                return Failed(ErrorCodes.AuthenticationFailed, "The keys do not sign in to the account.");
            }
            // The returned attributes leave out SecretKey.
            return new LoadResult
            {
                ResultStatus = ResultStatus.Successful,
                Result = account.Where(a => a.Key != "SecretKey").ToDictionary(a => a.Key, a => a.Value)
            };
        }

        private static LoadResult Failed(string code, string message)
        {
            return new LoadResult { ResultStatus = ResultStatus.Failed, ResultErrorCode = code, Error = new StatusDto { ErrorCode = code, Message = message } };
        }
    }
}

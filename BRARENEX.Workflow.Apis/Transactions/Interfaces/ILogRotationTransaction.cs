/*
 * Keeps a log rotation setting per API user. Read and delete take only apiUserId, and deletion
 * reports its outcome as a bool.
 */
using BRARENEX.Workflow.Apis.Models.LogRotation;

namespace BRARENEX.Workflow.Apis.Transactions.Interfaces
{
    public interface ILogRotationTransaction
    {
        LogRotationDto AddLogRotation(LogRotationDto input, int apiUserId);
        LogRotationDto GetLogRotationDetail(int apiUserId);
        LogRotationDto UpdateLogRotation(LogRotationDto input, int apiUserId);
        bool DeleteLogRotation(int apiUserId);
    }
}

/*
 * Stores at most one log rotation setting per API user, keyed by OwnerId. Add refuses a second one
 * with AlreadyExist. Get, update and delete all find the user's record through
 * GetLogRotationDetail, which throws NotFound when there is none.
 */
using BRARENEX.DAL;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;
using BRARENEX.Workflow.Apis.Models.LogRotation;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;

namespace BRARENEX.Workflow.Apis.Transactions.Implementations
{
    /// <summary>
    /// Each user's one log rotation setting.
    /// </summary>
    public class LogRotationTransaction : ILogRotationTransaction
    {
        public LogRotationDto AddLogRotation(LogRotationDto input, int apiUserId)
        {
            if (DataStore.Find<LogRotationDto>(l => l.OwnerId == apiUserId) != null)
            {
                throw new SystemLevelException("The log rotation is already set.", ErrorCodes.AlreadyExist);
            }
            // OwnerId always comes from the caller and overwrites whatever the input carried.
            input.OwnerId = apiUserId;
            return DataStore.Insert(input);
        }

        public LogRotationDto GetLogRotationDetail(int apiUserId)
        {
            var logRotation = DataStore.Find<LogRotationDto>(l => l.OwnerId == apiUserId);
            if (logRotation == null)
            {
                throw new SystemLevelException("No log rotation is set.", ErrorCodes.NotFound);
            }
            return logRotation;
        }

        public LogRotationDto UpdateLogRotation(LogRotationDto input, int apiUserId)
        {
            // Id and OwnerId are overwritten with the stored record's, so the update always
            // targets the owner's own record whatever Id the input held. It throws NotFound first
            // when no record exists.
            input.Id = GetLogRotationDetail(apiUserId).Id;
            input.OwnerId = apiUserId;
            DataStore.Update(input);
            return input;
        }

        public bool DeleteLogRotation(int apiUserId)
        {
            // A missing record throws NotFound before the delete; otherwise the result is whatever
            // DataStore.Delete reports.
            return DataStore.Delete<LogRotationDto>(GetLogRotationDetail(apiUserId).Id);
        }
    }
}

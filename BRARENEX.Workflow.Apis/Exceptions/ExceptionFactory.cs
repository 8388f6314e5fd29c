using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Helper.Exceptions;

namespace BRARENEX.Workflow.Apis.Exceptions
{
    /// <summary>
    /// Refusals of a request: a missing record is NotFound, a broken condition PreconditionFailed.
    /// </summary>
    public static class ExceptionFactory
    {
        public static void ThrowIfNull(object value, string message)
        {
            if (value == null)
            {
                throw new SystemLevelException(message, ErrorCodes.NotFound);
            }
        }

        public static void ThrowIfTrue(bool condition, string message)
        {
            if (condition)
            {
                throw new SystemLevelException(message, ErrorCodes.PreconditionFailed);
            }
        }
    }
}

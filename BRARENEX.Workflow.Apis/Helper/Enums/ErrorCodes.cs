/*
 * Holds the codes that API error responses carry, as shared static strings plus three constant
 * text codes. The response helpers compare an exception's code with NotFound, AlreadyExist,
 * InvalidAccess and PreconditionFailed by string equality to choose the HTTP status, so changing
 * one of those values changes which status that code maps to.
 */
namespace BRARENEX.Workflow.Apis.Helper.Enums
{
    public static class ErrorCodes
    {
        /// <summary>
        /// The codes the error responses carry; any assignment is shared process-wide.
        /// </summary>
        public static string AuthenticationFailed = "10001010";
        public static string InvalidAccess = "10001020";
        public static string InvalidData = "10001030";
        public static string ServerError = "10001050";
        /// <summary>
        /// Fields with no initializer hold null until something assigns them at run time, so a
        /// comparison against one of them matches only a null code or a value assigned later.
        /// </summary>
        public static string SuccessfullyAdded;
        public static string SuccessfullyUpdated;
        public static string UpdatedWithError;
        public static string AddedWithError;
        public static string SuccessfullyDeleted;
        public static string SuccessfullyRetrived;
        public static string NotFound = "10001040";
        public static string Available;
        public static string NotAvailable;
        public static string QuotaViolation;
        public static string OperationFailed;
        public static string OperationSuccessful;
        public static string PaymentVerified;
        public static string PaymentDecline;
        public static string PaymentNotValidate;
        public static string HTMLGateway;
        public static string AlreadyExist = "10001060";
        public static string NotAllowed;
        public static string BillingProfileNotFound;
        public static string TokenExpired;
        public static string PreconditionFailed = "10001070";
        /// <summary>
        /// Const values are copied into referencing assemblies at compile time, so changing one
        /// requires rebuilding them.
        /// </summary>
        public const string AdvDeleteRequired = "ADV_DELETE_REQUIRED";
        public const string LicenseViolation = "LICENSE_VIOLATION";
        public const string HttpError = "HTTP_ERROR";
    }
}

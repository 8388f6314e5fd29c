/*
 * Shared error texts and one switch that applies to the whole process.
 */
namespace BRARENEX.Workflow.Apis.Constants
{
    public static class CommonConstants
    {
        /// <summary>
        /// Whether the administrator allows the PST file extension.
        /// </summary>
        public static bool IsFileExtensionAllowed = true;

        public const string SipError = "The SIP address is in use in the organization.";
        /// <summary>
        /// {msg} is a named token, not a composite-format index, so string.Format cannot fill it;
        /// the token has to be replaced as text.
        /// </summary>
        public const string StandardErrorText = "The request could not be completed: {msg}";
        /// <summary>
        /// {0} takes the per-request limit here and the remaining room in the next message.
        /// </summary>
        public const string SkypeBulkAdditionLimitExceedErrorMessage = "At most {0} Skype users can be added at once.";
        public const string SkypeBulkAdditionErrorMessage = "There is room for {0} Skype users.";
    }
}

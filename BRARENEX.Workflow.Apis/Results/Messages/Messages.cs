/*
 * Fixed texts for errors and results, and the envelope that pairs a result message with its data.
 */
namespace BRARENEX.Workflow.Apis.Results.Messages
{
    public static class ErrorMessages
    {
        public const string T_LEVEL_TOO_HIGH = "The registrant belongs to an account the caller does not manage.";
        public const string MODEL_VALIDATION = "The request is not valid.";
        public const string DOAMIN_REGISTRATION_NO_ACCESS = "The caller has no access to domain registration.";
    }

    public static class ResultMessages
    {
        public const string ADD_TLD_SUCCESS = "TLD added.";
        public const string UPDATE_TLD_SUCCESS = "TLD updated.";
        public const string DELETE_TLD_SUCCESS = "TLD deleted.";
        public const string MIGRATE_TLD_SUCCESS = "TLDs migrated.";
    }

    /// <summary>
    /// A success message with its data.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Text and Data are set only here, because their setters are private.
        /// </summary>
        public Message(string message, object data)
        {
            Text = message;
            Data = data;
        }

        /// <summary>
        /// Json.NET writes Text under the name Message, so clients see the fields Message and Data.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Message")]
        public string Text { get; private set; }
        public object Data { get; private set; }
    }
}

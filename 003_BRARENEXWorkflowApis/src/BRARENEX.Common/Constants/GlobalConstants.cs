namespace BRARENEX.Common.Constants
{
    public static class GlobalConstants
    {
        /// <summary>
        /// The public folder settings classes: the properties of a mail-enabled folder they stand for.
        /// </summary>
        public const string PublicFolderAcceptedSendersClass = "AcceptMessagesOnlyFrom";
        public const string PublicFolderRejectedSendersClass = "RejectMessagesFrom";
        public const string PublicFolderForwardingClass = "ForwardingAddress";

        /// <summary>
        /// The verb of a permission process that adds an entry.
        /// </summary>
        public const string PROCESSA = "Add";
    }
}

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
    

        /// <summary>
        /// The platform of a provider or machine template whose machines serve the panel's roles.
        /// </summary>
        public const string Healthcare = "Healthcare";

        public static class Messages
        {
            public const string InvalidOsTemplate = "The OS template, its export script or its cloud template does not exist.";
            public const string DuplicateDisplayName = "A machine of that name already exists.";
            public const string ServerError = "The operation failed on the server.";
            public const string InvalidOwner = "The owner does not exist.";
            public const string BadRequest = "The request cannot be carried out.";
            public const string RoleUsedMultipleTime = "A role of the machine is used more than once.";
            public const string LockedVm = "The machine is locked.";
            public const string ErrorDeletingDedicated = "The machine is not the caller's to delete.";
            public const string UnallocatedVm = "The machine is not allocated.";
            public const string TransferToOwnerUserId = "The machine already belongs to that user.";
            public const string TransferToCurrentUserId = "A machine cannot be transferred to the caller.";
            public const string ErrorWhileTransfer = "The machine could not be transferred.";
        }

        public static class Policy
        {
            public const string VirtualMachine = "VirtualMachine";
        }
    }

    public static class ConstantStrings
    {
        public const string Unassigned = "unassigned";
    }
}

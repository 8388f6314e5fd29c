/*
 * String constants for SharePoint and server error messages, a model error key and the
 * pending-action states of a SharePoint site.
 */
namespace BRARENEX.Workflow.Apis.Constants
{
    public static class General
    {
        public const string ModelErrorKey = "Model";
    }

    public static class Errors
    {
        public static class SharePoint
        {
            /// <summary>
            /// Messages for a missing SharePoint server, site or subsite, and for a site that
            /// exists already.
            /// </summary>
            public const string SharePointServerNameDoesNotExist = "The SharePoint server does not exist.";
            public const string SharePointSiteNotFound = "The SharePoint site was not found.";
            public const string SharePointSiteAlreadyExist = "The SharePoint site exists already.";
            public const string SharePointSubSiteNotFound = "The SharePoint subsite was not found.";
        }

        public static class Server
        {
            public const string ServerNotFound = "The server was not found.";
        }
    }

    /// <summary>
    /// The pending action of a SharePoint site.
    /// </summary>
    public static class SharePointSiteMigration
    {
        public const string None = "None";
        public const string ApprovalPending = "ApprovalPending";
    }
}

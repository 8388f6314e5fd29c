/*
 * Names the kinds of Exchange bulk job and the states a grid operation can be in, as strings equal
 * to their own names, PstExport being "PstExport".
 */
namespace BRARENEX.Exchange.Jobs.Constants
{
    public static class ExchangeOperationTypeConstants
    {
        public const string PstExport = "PstExport";
        public const string PstImport = "PstImport";
        public const string BulkMailboxCreate = "BulkMailboxCreate";
        public const string BulkMailboxEdit = "BulkMailboxEdit";
    }

    public static class GridOperationStateConstants
    {
        public const string InProgress = "InProgress";
        public const string RemoteProcessStarted = "RemoteProcessStarted";
        public const string Completed = "Completed";
        public const string Failed = "Failed";
        public const string Disabled = "Disabled";
    }
}

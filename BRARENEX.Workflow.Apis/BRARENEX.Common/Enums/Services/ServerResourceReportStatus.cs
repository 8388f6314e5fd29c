namespace BRARENEX.Common.Enums.Services
{
    /// <summary>
    /// Why the resources an owner was given on a server refuse an action.
    /// </summary>
    public enum ServerResourceReportStatus
    {
        Unauthorized = 1,
        ResourceAllocationIssue = 2
    }
}

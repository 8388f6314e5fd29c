namespace BRARENEX.Workflow.Apis.Utilities
{
    /// <summary>
    /// The kinds of resources a user may be given.
    /// </summary>
    public enum ArtifactEnum
    {
        Exchange
    }
}

namespace BRARENEX.Workflow.Apis.Constants
{
    public static class CommonConstants
    {
        /// <summary>
        /// Whether the administrator allows the PST file extension.
        /// </summary>
        public static bool IsFileExtensionAllowed = true;
    }
}

namespace BRARENEX.Workflow.Apis
{
    /// <summary>
    /// What a per-organization right is checked on (BaseController.CheckPermission).
    /// </summary>
    public enum SecurableItem
    {
        Office365ResourceMailboxes
    }

    public enum Permission
    {
        Create,
        Read,
        ReadWrite,
        Update,
        Delete
    }
}

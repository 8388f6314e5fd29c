namespace BRARENEX.Provisioning.Endpoints.Base
{
    /// <summary>
    /// How a provisioning step on a machine ended.
    /// </summary>
    public enum EndpointResult
    {
        Success,
        Failed,
        OwnerUserRemoved,
        RoleUsedMultipleTime,
        VmLocked,
        ServerNotOwnedToUser
    }
}

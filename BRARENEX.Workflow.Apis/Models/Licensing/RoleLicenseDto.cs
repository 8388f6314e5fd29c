namespace BRARENEX.Workflow.Apis.Models.Licensing
{
    /// <summary>
    /// A licence bought for a server role on a server, for RoleCount users.
    /// </summary>
    public class RoleLicenseDto
    {
        public int Id { get; set; }
        public int ServerId { get; set; }
        public int ServerRoleId { get; set; }
        public int RoleCount { get; set; }
    }
}

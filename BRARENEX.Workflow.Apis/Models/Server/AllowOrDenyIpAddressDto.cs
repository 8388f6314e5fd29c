namespace BRARENEX.Workflow.Apis.Models.Server
{
    /// <summary>
    /// A client address allowed or denied on a server's resource.
    /// </summary>
    public class AllowOrDenyIpAddressDto
    {
        public int Id { get; set; }
        public int ResourceId { get; set; }
        public string IpAddress { get; set; }
        public bool IsAllow { get; set; }
    }
}

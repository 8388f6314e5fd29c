namespace BRARENEX.DAL.Models
{
    /// <summary>
    /// A managed server.
    /// </summary>
    public class Server
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// The account the panel connects with.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// The panel's account on the server.
        /// </summary>
        public string HcuserName { get; set; }
    }

    /// <summary>
    /// A SharePoint site collection of an organization, or a subsite of one (ParentSiteId).
    /// </summary>
    public class SharePointSite
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public int ServerId { get; set; }
        public int ParentSiteId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// ApprovalPending while the site collection waits to be made on the server.
        /// </summary>
        public string ActionStatus { get; set; }
        public int StatusId { get; set; }
        public int? CreatedBy { get; set; }
        /// <summary>
        /// Who deleted it; null while it is active.
        /// </summary>
        public int? DeletedBy { get; set; }
    }
}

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
        /// <summary>
        /// The account the panel connects with.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A SharePoint site of an organization.
    /// </summary>
    public class SharePointSite
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string Url { get; set; }
        public int? CreatedBy { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;

namespace BRARENEX.Workflow.Apis.Models.TransferedDomain
{
    /// <summary>
    /// A request to transfer a domain in from another registrar, with the domain's auth info.
    /// </summary>
    public class TransferedDomainDto
    {
        public int Id { get; set; }
        [Required]
        public string DomainName { get; set; }
        [Required]
        public string AuthCode { get; set; }
        public string TransferStatus { get; set; }
        public int RequestedBy { get; set; }
        public DateTime RequestDate { get; set; }
    }

    public class TransferedDomainSearchDto
    {
        public string SearchKeyword { get; set; }
        public int PageNo { get; set; }
        public int PageSize { get; set; }
    }
}
